/*
 * Base for distance-driven effects. Each Update measures the distance from a Rigidbody2D to the
 * closest target, maps it through a curve and passes the result to ApplyEffect, which subclasses
 * override.
 */
using UnityEngine;


public class ApplyEffectByDistance : MonoBehaviour
{
    public float _minDistance;
    public float _maxDistance;

    [Tooltip("0 = intensity at min distance, 1 = intensity at max distance")]
    public AnimationCurve _intensityByDistanceCurve;

    public Rigidbody2D _movingRigidbody;
    public enum CheckDistanceOnAxis { X, Y, XY }
    public CheckDistanceOnAxis _checkDistanceOnAxis = CheckDistanceOnAxis.XY;

    [Tooltip("Requires Target script on the game object")]
    public ObjectTarget _distanceTargetObject;

    Vector2 _movingObjectPos;
    Vector2 _targetObjectPos;

    void Reset()
    {
        // The default curve returns the normalized distance unchanged.
        _intensityByDistanceCurve = AnimationCurve.Linear(0, 0, 1, 1);
    }

    protected virtual void OnDisable()
    {
    }

    void Update()
    {
        var target = _distanceTargetObject.GetClosestTarget(transform, float.MaxValue);
        // Zeroing the unused component on both positions makes the distance one-dimensional.
        if (_checkDistanceOnAxis == CheckDistanceOnAxis.X)
        {
            _movingObjectPos = _movingRigidbody.position;
            _movingObjectPos.y = 0;
            _targetObjectPos = (Vector2)(target.transform.position);
            _targetObjectPos.y = 0;
        }
        else if (_checkDistanceOnAxis == CheckDistanceOnAxis.Y)
        {
            _movingObjectPos = _movingRigidbody.position;
            _movingObjectPos.x = 0;
            _targetObjectPos = (Vector2)(target.transform.position);
            _targetObjectPos.x = 0;
        }
        else
        {
            _movingObjectPos = _movingRigidbody.position;
            _targetObjectPos = (Vector2)(target.transform.position);
        }

        // Clamps the distance into min..max and normalizes it to 0..1. With min 2 and max 10, a
        // distance of 6 gives 0.5; anything under 2 gives 0, and anything over 10 gives 1.
        float interpDistance = (Mathf.Clamp(Mathf.Abs(Vector2.Distance(_movingObjectPos, _targetObjectPos)), _minDistance, _maxDistance) - _minDistance) / (_maxDistance - _minDistance);
        float interpForce = _intensityByDistanceCurve.Evaluate(interpDistance);

        ApplyEffect(interpForce);
    }

    protected virtual void ApplyEffect(float interpForce)
    {

    }
}
