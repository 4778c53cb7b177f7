/*
 * Each frame turns the rotation target, by default this transform, toward the closest target at up
 * to _rotationSpeed degrees per second, so its base direction points at it. A speed of zero pauses
 * tracking. On disable the rotation resets to identity unless _resetRotationOnDisable is cleared.
 */
using UnityEngine;

public class RotateTowardTarget : MonoBehaviour
{
    public ObjectTarget _target;
    public Vector2 _baseDirection = Vector2.right;
    public float _rotationSpeed;
    public bool _resetRotationOnDisable = true;

    public Transform _rotationTarget;

    public float rotationSpeed
    {
        set
        {
            _rotationSpeed = value;
        }
    }

    private void Start()
    {
        if (_rotationTarget == null)
        {
            _rotationTarget = this.transform;
        }
    }

    private void Update()
    {
        if (_rotationSpeed == 0)
        {
            return;
        }

        GameObject targetTransform = _target.GetClosestTarget(this.transform, float.MaxValue);

        Quaternion rotation = Quaternion.FromToRotation(_baseDirection, targetTransform.transform.position - this.transform.position);
        _rotationTarget.rotation = Quaternion.RotateTowards(_rotationTarget.rotation, rotation, _rotationSpeed * Time.deltaTime);
    }

    private void OnDisable()
    {
        if (_resetRotationOnDisable)
        {
            _rotationTarget.rotation = Quaternion.identity;
        }
    }
}
