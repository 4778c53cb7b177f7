/*
 * Maps positions onto a circular arc in the local XY plane of this object's transform, centred on
 * local up and spanning span degrees. ProjectPoint pulls any world point onto the arc by clamping
 * its angle. GetSegmentAngle turns an index into an evenly spaced angle, GetPoint turns that angle
 * into a world position, and Segment repeats both steps for each index.
 */
using System.Collections.Generic;
using UnityEngine;

public class Arc : MonoBehaviour
{
    [ValueRange(0, 360), Tooltip("The angle in degrees that the arc spans")]
    public float span;
    [Tooltip("How far from the center")]
    public float radius;

    public Vector3 ProjectPoint(Vector3 point)
    {
        // Casting to Vector2 drops local Z, so only the direction within the local XY plane
        // matters.
        var relativePos = (Vector2)transform.InverseTransformPoint(point);
        // SignedAngle measures from local up, so 0 is the arc's centre and clamping to plus or
        // minus span/2 keeps the point on the arc. Adding 90 converts to the x-axis angle that cos
        // and sin expect; e.g. local (1,1) gives -45, becomes 45, and yields that same direction
        // scaled to radius.
        var deg = Vector2.SignedAngle(Vector2.up, relativePos);
        deg = Mathf.Clamp(deg, -span / 2, span / 2);
        deg = (deg + 90) * Mathf.Deg2Rad;

        var p = new Vector3(Mathf.Cos(deg), Mathf.Sin(deg), 0);
        p *= radius;

        return transform.TransformPoint(p);
    }

    public Vector3 GetPoint(float deg)
    {
        // Angles here use the x-axis convention, so the valid range is 90 plus or minus span/2;
        // span 60 allows 60 to 120.
        deg = Mathf.Clamp(deg, 90 - span / 2, 90 + span / 2);
        deg *= Mathf.Deg2Rad;

        var p = new Vector3(Mathf.Cos(deg), Mathf.Sin(deg), 0);
        p *= radius;
        return transform.TransformPoint(p);
    }

    /// <summary>
    /// Zero segments return 0 and one segment returns 90, the centre. Otherwise the ends are
    /// inclusive: span 90 with 4 segments gives spacing 30 and angles 45, 75, 105, 135.
    /// </summary>
    public float GetSegmentAngle(int segmentNumber, int totalSegments)
    {
        if (totalSegments == 0)
        {
            return 0f;
        }

        if (totalSegments == 1)
        {
            return 90f;
        }

        segmentNumber = Mathf.Clamp(segmentNumber, 0, totalSegments - 1);

        float numSegments = totalSegments - 1;
        float spacePerSegment = span / numSegments;

        return 90 - (span / 2) + (segmentNumber * spacePerSegment);
    }

    /// <summary>
    /// A count of zero or less returns an empty list.
    /// </summary>
    public List<Vector3> Segment(int totalSegments)
    {
        var points = new List<Vector3>();

        for(var i = 0; i < totalSegments; i++)
        {
            points.Add(GetPoint(GetSegmentAngle(i, totalSegments)));
        }

        return points;
    }
}
