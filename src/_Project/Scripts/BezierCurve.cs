using UnityEngine;

// A cubic Bézier curve through its four control points (in local space); t runs from 0 to 1 along it.
// GetPoint gives the point in world space or, asked so, in local space; GetDirection the world tangent.
public class BezierCurve : MonoBehaviour
{
    public Vector3[] _points =
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(1f, 0f, 0f),
        new Vector3(2f, 0f, 0f),
        new Vector3(3f, 0f, 0f)
    };

    protected virtual int SegmentCount => _points.Length >= 4 ? 1 : 0;

    public Vector3 GetPoint(float t, bool worldSpace = true)
    {
        Vector3 point = Evaluate(t, false);
        return worldSpace ? transform.TransformPoint(point) : point;
    }

    public Vector3 GetVelocity(float t)
    {
        return transform.TransformPoint(Evaluate(t, true)) - transform.position;
    }

    public Vector3 GetDirection(float t)
    {
        return GetVelocity(t).normalized;
    }

    Vector3 Evaluate(float t, bool derivative)
    {
        int segments = SegmentCount;
        if (segments <= 0)
        {
            return derivative || _points.Length == 0 ? Vector3.zero : _points[0];
        }
        t = Mathf.Clamp01(t) * segments;
        int i = Mathf.Min((int)t, segments - 1);
        t -= i;
        i *= 3;
        Vector3 p0 = _points[i], p1 = _points[i + 1], p2 = _points[i + 2], p3 = _points[i + 3];
        float u = 1f - t;
        if (derivative)
        {
            return (3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2)) * segments;
        }
        return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
    }
}
