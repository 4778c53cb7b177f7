/*
 * Scales the camera speed modifier with the speed of the nearest followed body.
 */
using UnityEngine;

public class VelocityModifiedCameraBounds : CameraBounds {

    public ObjectTarget _followObject;
    public float _minSpeedModifier = 0.5f;
    public float _maxSpeedModifier = 2f;
    public float _minVelocity;
    public float _maxVelocity = 10f;

    public override void Update() {
        base.Update();

        var followRigidbody = _followObject.GetClosestTarget(transform).GetComponent<Rigidbody2D>();
        // Lerp clamps, so with the defaults (velocity 0 to 10, modifier 0.5 to 2) a speed of 5
        // gives 1.25 and any speed of 10 or more gives 2.
        _cameraSpeedModifier = Mathf.Lerp(_minSpeedModifier, _maxSpeedModifier, (followRigidbody.velocity.magnitude - _minVelocity) / (_maxVelocity - _minVelocity));
    }
}
