/*
 * Moves a FollowSplineProgress's progress toward _targetValue at a set rate each frame and turns
 * on _enableWhenComplete once it arrives. When _loop is set, it then heads back to the progress
 * held at enable time and swaps direction at each arrival. OnEnable captures the start point, the
 * target and the rate, and Update steps toward whichever end is current.
 */
using UnityEngine;

public class ReturnSplineToValue : MonoBehaviour
{
	public float _targetValue;

	public float _adjustSpeed;

	public bool _loop;

	public bool _scaleSpeedByDistanceBetweenEnds;

	public FollowSplineProgress _splineFollower;

	public GameObject _enableWhenComplete;

	private float _initialPosValue;

	private float _targetEndValue;

	private float _usedSpeed;

	private bool _loopingBack;

	private void OnEnable()
	{
		_initialPosValue = _splineFollower.progress;
		_targetEndValue = _targetValue;
		// With scaling on, the rate is divided by the straight-line distance between the spline's
		// two ends: _adjustSpeed 2 over a distance of 4 gives 0.5 progress per second.
		_usedSpeed = (_scaleSpeedByDistanceBetweenEnds ? (_adjustSpeed / Vector2.Distance(_splineFollower.GetSplineProgressPosition(0f), _splineFollower.GetSplineProgressPosition(1f))) : _adjustSpeed);
	}

	private void Update()
	{
		float remainingProgress = _targetEndValue - _splineFollower.progress;
		if (_loopingBack)
		{
			// On the return leg the step is negative, and Max stops it at the remaining amount.
			_splineFollower.progress += Mathf.Max(Mathf.Sign(remainingProgress) * Time.deltaTime * _usedSpeed, remainingProgress);
		}
		else
		{
			// The step is capped at the remaining amount, so with 0.01 left and a step of 0.05
			// progress lands exactly on the target.
			_splineFollower.progress += Mathf.Min(Mathf.Sign(remainingProgress) * Time.deltaTime * _usedSpeed, remainingProgress);
		}
		// remainingProgress was measured before this frame's step, so completion is seen one frame
		// after arrival.
		if (_enableWhenComplete != null && remainingProgress == 0f)
		{
			_enableWhenComplete.SetActive(value: true);
		}
		if (!_loop || remainingProgress != 0f)
		{
			return;
		}
		if (!_loopingBack)
		{
			_targetEndValue = _initialPosValue;
			_loopingBack = true;
		}
		else
		{
			_targetEndValue = _targetValue;
			_loopingBack = false;
		}
	}
}
