/*
 * Modes for Bezier control points, numbered 0, 1 and 2 in order.
 */
using UnityEngine;

public enum BezierControlPointMode
{
    Free,
    Aligned,
    Mirrored
}
