/*
 * Each frame, sets a spline follower's progress to whichever of three candidates best aims the
 * start-to-end direction at the closest target. The candidates are unchanged, forward, or back by
 * aim speed times frame time. Alignment is the 2D dot product of normalized directions, from -1 to
 * 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class AimSplineObjectOnTarget : MonoBehaviour {

	public ObjectTarget _target;
    public float _aimSpeed;

	public FollowSplineProgress _splineFollower;
	public Transform _aimStartPoint;
	public Transform _aimEndPoint;

    /// <summary>
    /// A negative value keeps the follower's current progress on enable.
    /// </summary>
    public float _initialProgress = -1;

    void OnEnable() {
        if (_initialProgress >= 0) {
            _splineFollower.progress = _initialProgress;
        }
    }

    void Update () {

        var aims = new List<float> { 0, _aimSpeed * Time.deltaTime, - _aimSpeed * Time.deltaTime };
        float bestAim = -2;
        var targetPos = (Vector2)_target.GetClosestTarget(transform, float.MaxValue).transform.position;
        float bestProgress = 0;
        float originalProgress = _splineFollower.progress;

        foreach (var aim in aims) {
            float newProgress = originalProgress + aim;
            _splineFollower.progress = newProgress;

            float targetAim = Vector2.Dot(((Vector2)_aimEndPoint.transform.position - (Vector2)_aimStartPoint.transform.position).normalized, (targetPos - (Vector2)_aimStartPoint.transform.position).normalized);
            // Because of >=, ties go to the later candidate, so equal alignment prefers stepping
            // back.
            if (targetAim >= bestAim) {
                bestProgress = newProgress;
                bestAim = targetAim;
            }
        }

        _splineFollower.progress = bestProgress;
    }
}
