/*
 * While enabled, registers this component's speed, impulse and rate-limit multipliers with the
 * PhysicsManager found on this object or a parent, and unregisters them on disable; the manager
 * reads these public fields each time it changes velocity.
 */
using System;
using UnityEngine;

public class PhysicsModifier : MonoBehaviour
{
    private PhysicsManager _physicsManager;
    public float _speedModifier = 1f;
    public float _internalImpulseModifier = 1f;
    public float _externalImpulseModifier = 1f;
    /// <summary>
    /// A value of 0 or less adds no rate limit, because RestrictVelocityChange only uses positive
    /// values.
    /// </summary>
    public float _maxSpeedChange;

    protected virtual void OnEnable()
    {
        if(this._physicsManager == null)
        {
            this._physicsManager = this.GetComponentInParent<PhysicsManager>();
        }
        this._physicsManager.AddModifier(this);
    }

    protected virtual void OnDisable()
    {
        if(!(this._physicsManager != null))
        {
            return;
        }
        this._physicsManager.RemoveModifier(this);
    }
}
