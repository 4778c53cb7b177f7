/*
 * Drives a spline follower's progress from an animation curve evaluated at the time since enable,
 * using the chosen time mode, on fixed updates, frame updates or both.
 */
using UnityEngine;

public class SplineProgressAnimator : MonoBehaviour {
	public bool _onFixedUpdate = true;
	public bool _onUpdate = true;
	
	public AnimationCurve _animationCurve;
	public FollowSplineProgress _splineFollower;
	public TimeMode _timeMode;

	private float _startTime;

	void OnEnable(){
		_startTime = GameUtil.GetCurrentTime( _timeMode );
	}

	void FixedUpdate() {
		if( _onFixedUpdate ) {
			float time = GameUtil.GetCurrentTime( _timeMode ) - _startTime;
			// The curve's output is used directly as progress, with no clamping here.
			_splineFollower.progress = _animationCurve.Evaluate(time);
		}
	}          
	
	void Update() {
		if( _onUpdate ) {
			float time = GameUtil.GetCurrentTime( _timeMode ) - _startTime;
			_splineFollower.progress = _animationCurve.Evaluate(time);
		}
	}
}
