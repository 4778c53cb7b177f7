/*
 * Spins a transform continuously at _rotationSpeed degrees per second, in whichever direction
 * turned it toward the closest target by the shorter way when it was enabled.
 */
using System;
using UnityEngine;

public class FixedDirectionRotateTowardsTarget : MonoBehaviour
{
    public ObjectTarget _target;
    public Vector2 _baseDirection = Vector2.right;
    public float _rotationSpeed = 0;
    public Transform _rotationTarget;

    public float rotationSpeed
    {
        set { _rotationSpeed = value; }
    }
    
    private float _rotationDirection;

    private void OnEnable()
    {
        if (_rotationTarget == null)
        {
            _rotationTarget = transform;
        }

        GameObject closestTarget = _target.GetClosestTarget(_rotationTarget, Single.MaxValue);
        
        Quaternion new_angle  = Quaternion.FromToRotation(_baseDirection, closestTarget.transform.position - _rotationTarget.position);
        // DeltaAngle gives the signed shortest difference: from 350 to 10 degrees it is +20, so
        // the sign is +1; Mathf.Sign also yields +1 for zero.
        float angle_dif = Mathf.DeltaAngle(_rotationTarget.transform.rotation.eulerAngles.z, new_angle.eulerAngles.z);
        
        _rotationDirection = Mathf.Sign(angle_dif);
    }

    void Update()
    {
        if (_rotationSpeed == 0)
            return;
        
        _rotationTarget.Rotate(Vector3.forward, _rotationDirection * _rotationSpeed * Time.deltaTime);
    }
}
