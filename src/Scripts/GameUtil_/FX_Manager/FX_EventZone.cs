/*
 * Copies the boundary line's spline into every fill shape once at Start, including points, tangent
 * modes and both tangents, so the fills take the boundary's outline. Later edits to the boundary
 * are not carried over.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

public class FX_EventZone : MonoBehaviour
{
    public SpriteShapeController _boundaryLine;
    public List<SpriteShapeController> _fillShapes;

    void Start()
    {
        UpdateFillShapeSpline();
    }

    void UpdateFillShapeSpline()
    {
        foreach (SpriteShapeController fillShape in _fillShapes)
        {
            Spline boundarySpline = this._boundaryLine.spline;
            Spline fillSpline = fillShape.spline;

            // Clearing first makes the fill an exact copy; inserting at index i then rebuilds the
            // points in the same order.
            fillSpline.Clear();
            for (int i = 0; i < boundarySpline.GetPointCount(); i++)
            {
                fillSpline.InsertPointAt(i, boundarySpline.GetPosition(i));
                fillSpline.SetTangentMode(i, boundarySpline.GetTangentMode(i));
                fillSpline.SetLeftTangent(i, boundarySpline.GetLeftTangent(i));
                fillSpline.SetRightTangent(i, boundarySpline.GetRightTangent(i));
            }
        }
    }
}
