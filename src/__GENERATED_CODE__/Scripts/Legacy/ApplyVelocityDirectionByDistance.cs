/*
 * Sets the rigidbody velocity to a per-axis blend of _minVelocity and _maxVelocity weighted by
 * interpForce, and zeroes it on disable.
 */
using UnityEngine;

public class ApplyVelocityDirectionByDistance : ApplyEffectByDistance
{
    public Vector2 _minVelocity;
    public Vector2 _maxVelocity;

    protected override void OnDisable()
    {
        _movingRigidbody.velocity = Vector2.zero;
    }

    protected override void ApplyEffect( float interpForce )
    {
        _movingRigidbody.velocity = Vector2.Lerp( _minVelocity, _maxVelocity, interpForce );
    }
}
