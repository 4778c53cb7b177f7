/*
 * Forwards target requests to one of two other ObjectTargets, picked by evaluating a condition on
 * every call, so the chosen target can change from one request to the next. Both methods choose
 * the same way and pass along the request source and distance limit.
 */
using UnityEngine;

public class ConditionalObjectTarget : ObjectTarget {

    public EventCondition _condition;
    public ObjectTarget _whenValid;
    public ObjectTarget _whenInvalid;

    public override GameObject GetTarget() {

        if (_condition.Evaluate()) {
            return _whenValid.GetTarget();
        } else {
            return _whenInvalid.GetTarget();
        }

    }

    public override GameObject GetClosestTarget(Transform requestSource, float maxDistance = float.MaxValue) {
        if (_condition.Evaluate()) {
            return _whenValid.GetClosestTarget(requestSource, maxDistance);
        } else {
            return _whenInvalid.GetClosestTarget(requestSource, maxDistance);
        }
    }

}
