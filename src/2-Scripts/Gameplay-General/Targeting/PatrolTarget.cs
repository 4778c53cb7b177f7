/*
 * Chooses patrol points among objects tagged _tag, which are found on first use and cached.
 * GetTarget picks one at random. GetClosestTarget returns the nearest in-range point whose name
 * differs from the last one returned, so repeated calls hop between points. When no other point is
 * in range, it falls back to the last point.
 */
using System;
using UnityEngine;

public class PatrolTarget : ObjectTarget
{
    public string _tag;
    private GameObject[] _targets;
    private GameObject _lastTarget;
	
    public override GameObject GetTarget()
    {
        if (this._targets == null)
        {
            this._targets = GameObject.FindGameObjectsWithTag(this._tag);
        }
        return this._targets[UnityEngine.Random.Range(0, this._targets.Length)];
    }
	
    public override GameObject GetClosestTarget(Transform requestSource, float maxDistance)
    {
        if (this._targets == null)
        {
            this._targets = GameObject.FindGameObjectsWithTag(this._tag);
        }
        // When called with float.MaxValue, the square overflows to infinity, so every distance
        // passes.
        float maxSqrDistance = maxDistance * maxDistance;
        float closestSqrDistance = float.MaxValue;
        GameObject closestTarget = null;
        GameObject[] targets = this._targets;
        for (int i = 0; i < targets.Length; i++)
        {
            GameObject target = targets[i];
            float sqrDistance = (target.transform.position - requestSource.position).sqrMagnitude;
            if (sqrDistance < closestSqrDistance && sqrDistance < maxSqrDistance)
            {
                // With no previous target, the first in-range point seeds _lastTarget. For
                // example, A at distance 5 then B at 3 returns B, and the next call from the same
                // spot skips B by name and returns A.
                if (this._lastTarget == null)
                {
                    this._lastTarget = target;
                    closestSqrDistance = sqrDistance;
                    closestTarget = target;
                }
                else if (this._lastTarget.name != target.name)
                {
                    closestSqrDistance = sqrDistance;
                    closestTarget = target;
                }
            }
        }
        if (closestTarget == null && this._lastTarget != null && (this._lastTarget.transform.position - requestSource.position).sqrMagnitude < maxSqrDistance)
        {
            closestTarget = this._lastTarget;
        }
        this._lastTarget = closestTarget;
        return closestTarget;
    }
}
