// A chain of cubic Bézier curves sharing end points (3n+1 control points); t runs over the whole chain,
// each curve taking an equal share.
public class BezierSpline : BezierCurve
{
    protected override int SegmentCount => _points.Length >= 4 ? (_points.Length - 1) / 3 : 0;
}
