/*
 * Each physics step, sets the inherited _speedModifier from a curve of the distance between the
 * nearest targets of two ObjectTargets. It can ease toward that value, and it restores the initial
 * value on disable.
 */
using UnityEngine;

public class DistanceBasedPhysicsModifier : PhysicsModifier
{
    public ObjectTarget _target1;
    public ObjectTarget _target2;
    public AnimationCurve _speedModifierDistanceCurve;

    public float _adjustSpeed = -1;

    private float _initialModifier;

    private void Awake()
    {
        _initialModifier = _speedModifier;
    }

    private void FixedUpdate()
    {
        float distanceBetween = Vector2.Distance( _target1.GetClosestTarget( transform, float.MaxValue ).transform.position, _target2.GetClosestTarget( transform, float.MaxValue ).transform.position );
        float distanceModifier = _speedModifierDistanceCurve.Evaluate( distanceBetween );

        if ( _adjustSpeed > 0 )
        {
            // A positive _adjustSpeed caps the change per second. Example: at 2 with a 0.02 s
            // step, the value moves at most 0.04 per step. Otherwise it snaps to the curve value.
            _speedModifier = Mathf.MoveTowards( _speedModifier, distanceModifier, _adjustSpeed * Time.deltaTime );
        }
        else
        {
            _speedModifier = distanceModifier;
        }
    }

    protected override void OnDisable()
    {
        _speedModifier = _initialModifier;
        base.OnDisable();
    }
}
