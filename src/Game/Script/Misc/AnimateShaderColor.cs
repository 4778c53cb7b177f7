/*
 * Animates a material color property each time the object is enabled, bracketing the run with
 * StartSequence and EndSequence. One mode lerps start to end once. Back-and-forth mode goes from
 * start to end and back, holding the end color briefly around the middle. It ends the sequence at
 * the halfway point and deactivates the object after the timer runs out.
 */
using UnityEngine;

public class AnimateShaderColor : SequentiableBehaviour {

	public Renderer _renderer;
    public string _colorName = "_color";
    public Color _startingColor;
    public Color _endingColor;
    public float _animationTime;
    public float _timeAtEndValue = .1f;
    public bool _isBackAndForth;

    private float _animationTimer;
    private bool _isComplete;

    void Reset() {
        _renderer = GetComponent<Renderer>();
    }

    void OnEnable() {
        StartSequence();

        if (_renderer == null) {
            _renderer = GetComponent<Renderer>();
        }

        _renderer.material.SetColor(_colorName, _startingColor);
        _animationTimer = 0;
        _isComplete = false;
	}

    void OnDestroy() {
        DestroyImmediate(_renderer.material);
    }

	void LateUpdate () {

        if (_animationTimer < _animationTime) {
            _animationTimer += Time.deltaTime;

            if (_renderer.enabled) {
                if (!_isBackAndForth) {
                    _renderer.material.SetColor(_colorName, Color.Lerp(_startingColor, _endingColor, _animationTimer / _animationTime));
                }
                else {
                    // Example with time 1 and hold 0.1: t=0 gives 0.9 (near the start color), t
                    // from 0.45 to 0.55 gives 0 (end color held), and t=1 gives 0.9 again.
                    float interp = Mathf.Max(0, Mathf.Abs(Mathf.Min(_animationTimer / _animationTime, 1) - .5f) * 2 - _timeAtEndValue / _animationTime);
                    _renderer.material.SetColor(_colorName, Color.Lerp(_endingColor, _startingColor, interp));
                }
            }
        }
	    else {
            if (_isComplete && _isBackAndForth) {
                gameObject.SetActive(false);
            }
        }

        if (!_isComplete && (_animationTimer >= _animationTime || (_animationTimer >= _animationTime * .5f && _isBackAndForth))) {

            if (_isBackAndForth) {
                _renderer.material.SetColor(_colorName, Color.Lerp(_endingColor, _startingColor, 0));
            }
            EndSequence();
            _isComplete = true;
        }
    }
}
