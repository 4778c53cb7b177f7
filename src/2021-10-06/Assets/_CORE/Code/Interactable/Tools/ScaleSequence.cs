/*
 * Scales a target from _initialScale to a randomly extended final scale along a curve over
 * _scaleTime, then ends the sequence.
 */
using UnityEngine;

public class ScaleSequence : SequentiableBehaviour {
	public float _scaleTime;
	public Vector3 _initialScale = Vector3.one;
	public Vector3 _finalScale = Vector3.one;
	public Vector3 _additionalRandomScale = Vector3.zero;
	public Transform _target;

	public AnimationCurve _curve;
	public TimeMode _timeMode;
	
	protected float _startTime;
	protected Vector3 _trueFinalScale;

	private void OnValidate()
	{
		if(_curve == null || _curve.keys.Length < 2)
		{
			_curve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
		}
	}

	protected virtual void OnEnable () {
		StartSequence();
		_startTime = GameUtil.GetCurrentTime(_timeMode);
		// One random factor scales all three axes. Example: final 2, extra 1 on each axis and a
		// random value of 0.5 give 2.5 on each axis.
		_trueFinalScale = _finalScale + (Random.value * _additionalRandomScale);
	}
	
	protected virtual void Update () {
		float lerpValue = _scaleTime > 0f ? (GameUtil.GetCurrentTime(_timeMode) - _startTime) / _scaleTime : 1f;
		// The lerp is unclamped, so curve values outside 0 to 1 overshoot the scales. A zero
		// _scaleTime jumps straight to the end.
		_target.localScale = Vector3.LerpUnclamped(_initialScale, _trueFinalScale, _curve.Evaluate(lerpValue));
		if(lerpValue >= 1f)
		{
			EndSequence();
		}
	}

}
