/*
 * Rotates a target about Z by _rotation degrees over _rotationTime, starting from the angle it had
 * at Awake, and ends the sequence when the time is up.
 */
using UnityEngine;

public class RotationSequence : SequentiableBehaviour {
	public float _rotationTime;
	public float _rotation;
	public Transform _target;
	public bool _resetRotationOnEnd;
	public bool _useSmoothStep = true;
	public TimeMode _timeMode;
	
	float _initialRotation;
	float _startTime;
	float _rotationValue;

	protected virtual void Awake () {
		var trueTarget = _target.GetComponent<ObjectTarget>();
		if(trueTarget != null)
		{
			// An ObjectTarget on the target is replaced by its closest target to this object, with
			// no distance limit.
			_target = trueTarget.GetClosestTarget(transform, float.MaxValue).transform;
		}
		_initialRotation = _target.localRotation.eulerAngles.z;
	}

	protected override void EndSequence () {
		if(_resetRotationOnEnd)
		{
			_target.localRotation = Quaternion.AngleAxis(_initialRotation, Vector3.forward);
		}
		base.EndSequence();
	}

	protected virtual void OnEnable () {
		StartSequence();
		_startTime = GameUtil.GetCurrentTime(_timeMode);
	}

	protected virtual void FixedUpdate () {
		float lerpValue = (GameUtil.GetCurrentTime(_timeMode) - _startTime) / _rotationTime;
		// Example: start 10 degrees, _rotation 90, 2 s, smoothing on. At 1 s SmoothStep gives 0.5,
		// so the angle is 55 degrees.
		_rotationValue = (CalculateRotation(lerpValue) * _rotation) + _initialRotation;

		_target.localRotation = Quaternion.AngleAxis(_rotationValue, Vector3.forward);

		// FixedUpdate keeps running after the end, so each step re-applies the final angle, and
		// with _resetRotationOnEnd EndSequence then sets it back again.
		if(lerpValue >= 1f)
		{
			EndSequence();
		}
	}

	protected virtual float CalculateRotation(float lerpValue)
	{
		if (_useSmoothStep)
		{
			lerpValue = Mathf.SmoothStep(0f, 1f, lerpValue);
		}
		return lerpValue;
	}

}
