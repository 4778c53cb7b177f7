/*
 * Each time it is enabled, turns the rotation target so its base direction points at the closest
 * target, using the 2D offset. On disable the rotation resets to identity unless
 * _keepRotationOnDisable is set.
 */
using UnityEngine;

public class RotateTowardTargetOnEnable : MonoBehaviour
{
    public ObjectTarget _target;
    public Vector2 _baseDirection = Vector2.right;
    public Transform _rotationTarget;

    public bool _keepRotationOnDisable;

    void Start()
    {
        if (_rotationTarget == null)
        {
            _rotationTarget = this.transform;
        }
    }

    void OnEnable()
    {
        // OnEnable runs before Start on first activation, so the default target is set here too.
        if (_rotationTarget == null)
        {
            _rotationTarget = this.transform;
        }

        Vector3 targetPosition = _target.GetClosestTarget(this.transform, float.MaxValue).transform.position;

        Quaternion rotation = Quaternion.FromToRotation(_baseDirection, (Vector2)(targetPosition - this.transform.position));
        // A 1000-degree step exceeds any angle, so this snaps straight to the rotation.
        _rotationTarget.rotation = Quaternion.RotateTowards(_rotationTarget.rotation, rotation, 1000);
    }

    private void OnDisable()
    {
        if (!_keepRotationOnDisable)
        {
            _rotationTarget.rotation = Quaternion.identity;
        }
    }
}
