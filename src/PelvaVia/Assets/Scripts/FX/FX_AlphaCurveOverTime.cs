using UnityEngine;

// This is a simple script that takes an animationcurve and maps it to a cycle, it enables a sin wave like effect when storyed on sprites and the desired effect is to manipulate alpha.
public class FX_AlphaCurveOverTime : MonoBehaviour {
    public float _periodLength;
    public AnimationCurve _alphaOverPeriod;
    public bool _randomizeStartTime;
    float _currentPositionInPeriod;
    SpriteRenderer _sr;

    /// <summary>
    /// Not serialized, so both start false and zero on load and can only be set from code.
    /// </summary>
    [System.NonSerialized]
    public bool _useOverrideMultiplier;
    [System.NonSerialized]
    public float _overrideMultiplier;

    // Use this for initialization
    void Start () {
        _sr = GetComponent<SpriteRenderer>();
        if (_randomizeStartTime)
        {
            _currentPositionInPeriod = Random.Range(0, _periodLength);
        }
	}
	
	// Update is called once per frame
	void Update () {
        // Wraps into zero to _periodLength, so the period must be above zero. With a period of 2,
        // a position of 1.9 plus 0.2 frame time becomes 0.1.
        _currentPositionInPeriod = Mathf.Repeat(_currentPositionInPeriod + Time.deltaTime, _periodLength);
        float normalizedTime = _currentPositionInPeriod / _periodLength;
        
        Color c = _sr.color;
        c.a = _useOverrideMultiplier ? _alphaOverPeriod.Evaluate(normalizedTime) * _overrideMultiplier : _alphaOverPeriod.Evaluate(normalizedTime) ;
        _sr.color = c;

	}
}
