using UnityEngine;

public class EnableBasedOnRelativePositionBetweenTargets : MonoBehaviour {

    public ObjectTarget _positionSource;
    public ObjectTarget _positionTarget;
    public GameObject _enableIfTargetLeft;
    public GameObject _enableIfTargetRight;

    /// <summary>
    /// Evaluated once per enable, on x alone. An equal x counts as left.
    /// </summary>
    void OnEnable()
    {
        GameObject source = _positionSource.GetClosestTarget(transform);
        // Each target is the one closest to this transform.
        bool isTargetOnRight = _positionTarget.GetClosestTarget(transform).transform.position.x - source.transform.position.x > 0.0f;
        _enableIfTargetRight.SetActive(isTargetOnRight);
        _enableIfTargetLeft.SetActive(!isTargetOnRight);
    }
}
