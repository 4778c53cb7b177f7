/*
 * Each Update, searches nearby progress values on a FollowSplineProgress to bring this transform
 * as close as possible to the closest ObjectTarget. Every trial sets progress and then reads
 * transform.position, so the search relies on the follower moving this transform. The best
 * progress found is set at the end.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.EventSystems.EventTrigger;

public class FollowSplineObjectOnTarget : MonoBehaviour 
{
	public ObjectTarget _target;

	public FollowSplineProgress _splineFollower;

	public float _initialProgress = -1;
    public float _iterationStep = 0.001f;
    public bool _considerX = true;
    public bool _considerY = true;

	private void OnEnable()
	{
		// A negative _initialProgress, such as the default -1, leaves the current progress as it
		// is.
		if(_initialProgress >= 0)
			_splineFollower.progress = _initialProgress;
	}

	void Update () 
	{
		Queue<float> q = new Queue<float>();
		q.Enqueue(_iterationStep);
		q.Enqueue(-_iterationStep);

		var closestTarget = _target.GetClosestTarget(transform);
		if(closestTarget == null)
			return;

		Vector2 targetPosition = closestTarget.transform.position;

		float closestDist = Mathf.Abs(Vector2.SqrMagnitude((Vector2)transform.position - targetPosition));

		float splineProgress = _splineFollower.progress;

		float closestProgress = splineProgress; 

		while(q.Count > 0)
		{
			float offset = q.Dequeue();

			float testProgress = splineProgress + offset;

			_splineFollower.progress = testProgress;

			float dist = Mathf.Abs(Vector2.SqrMagnitude((Vector2)transform.position - targetPosition));

			if(dist < closestDist)
			{
				closestProgress = testProgress;

				closestDist = dist;

				// A closer trial queues one more step in the same direction, so each direction
				// walks on until a step stops improving. From 0.5 with step 0.001 it tries 0.501
				// and 0.499, then 0.502 if 0.501 was closer.
				q.Enqueue(offset + Mathf.Sign(offset) * _iterationStep);
			}
		}

		_splineFollower.progress = closestProgress;
	}

}
