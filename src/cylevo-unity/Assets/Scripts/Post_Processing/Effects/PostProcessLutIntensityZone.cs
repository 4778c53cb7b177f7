/*
 * Each frame, projects the exploration camera onto the line from _startPosition to _endPosition.
 * The resulting fraction is clamped to 0..1, run through _curve and scaled by _curveMultiplier to
 * give the LUT intensity. Gizmos show the line, the projected point in red and the camera in blue.
 */
using UnityEngine;

public class PostProcessLutIntensityZone : MonoBehaviour 
{
    public AddPostProcessLut addPostProcessLut;

    public Transform _startPosition;
    public Transform _endPosition;
    public AnimationCurve _curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public float _curveMultiplier = 1f;

    void Update()
    {
        addPostProcessLut._intensity = _curveMultiplier * _curve.Evaluate(Mathf.Clamp01(InverseLerp(_startPosition.position, _endPosition.position, GameUtil.ExplorationCamera.transform.position)));
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(_startPosition.position, _endPosition.position);
        if (GameUtil.ExplorationCamera != null)
        {
            // The projection drawn here is unclamped, so the red sphere can fall beyond either end
            // of the line.
            Gizmos.DrawSphere(
                InverseLerp(_startPosition.position, _endPosition.position, GameUtil.ExplorationCamera.transform.position) * (_endPosition.position - _startPosition.position) + _startPosition.position,
                0.5f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(GameUtil.ExplorationCamera.transform.position, 0.5f);
        }
    }

    public float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
    {
        Vector3 AB = b - a;
        Vector3 AV = value - a;
        // Example: a (0,0,0), b (10,0,0) and camera (5,3,0) give 50 / 100 = 0.5. The sideways
        // offset is ignored. The divisor is zero when a and b coincide.
        return Vector3.Dot(AV, AB) / Vector3.Dot(AB, AB);
    }
}
