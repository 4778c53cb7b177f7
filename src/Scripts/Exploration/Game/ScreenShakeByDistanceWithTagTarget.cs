/*
 * Before the base setup, optionally replaces the distance target with the ObjectTarget on the
 * first object carrying a given tag.
 */
using UnityEngine;

public class ScreenShakeByDistanceWithTagTarget : ScreenShakeByDistance {

    public string _targetTagOverride = "None";

    protected override void Awake() {
        GameObject targetObject = null;

        // "None" turns the lookup off; when no tagged object is found, the existing target is
        // kept.
        if (_targetTagOverride != "None") {
            targetObject = GameObject.FindGameObjectWithTag(_targetTagOverride);
        }

        if (targetObject) {
            _distanceTargetObject = targetObject.GetComponent<ObjectTarget>();
        }

        base.Awake();
    }

}
