/*
 * Supplies a rectangular camera limit from two corner transforms and registers it with the
 * exploration camera's CameraController when enabled. Disabling does not unregister it. Instead
 * the rectangle grows outward over time until isValid turns false. Only OnDestroy removes it from
 * the controller, and re-enabling snaps the rectangle back to the exact corners. Gizmos draw the
 * fully expanded frame in grey and the current frame in red.
 */
using UnityEngine;

public class CameraRestriction : MonoBehaviour
{
    public Transform _topRight, _bottomLeft;
    /// <summary>
    /// Distance in world units that each side moves outward after disabling; it is also the margin
    /// of the grey gizmo frame.
    /// </summary>
    public float _disableExpand = 100f;
    /// <summary>
    /// Expansion speed in units per second; with the defaults of 100 and 2 the growth takes 50
    /// seconds.
    /// </summary>
    public float _disableLerpSpeed = 2.0f;
    private CameraController _cameraController;

    /// <summary>
    /// Negative while enabled; otherwise the Time.time of the last disable, which drives the
    /// expansion.
    /// </summary>
    private float _lastDisableTime;

    public static bool DrawGizmos = false;

    void OnEnable()
    {
        // Back to the enabled marker, so both clamp properties return the raw corners again.
        _lastDisableTime = -1.0f;

        if(_cameraController == null)
        {
            _cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        }

        if(_cameraController)
            _cameraController.AddCameraRestriction(this);
    }

    void OnDisable()
    {
        _lastDisableTime = Time.time;
    }

    void OnDestroy()
    {
        if (_cameraController)
            _cameraController.RemoveCameraRestriction(this);
    }

    public Vector2 topRightCameraClamp
    {
        get{
            if (_lastDisableTime < 0.0f)
            {
                return _topRight.transform.position;
            }
            float disableLerpTime = _disableExpand / _disableLerpSpeed;

            Vector2 disableOffset = new Vector2(_disableExpand, _disableExpand);
            // Example with the defaults: 25 seconds after disabling, t = 25 / 50 = 0.5, so the
            // corner sits 50 units right and up. Clamp01 holds it at +100 afterwards.
            return Vector2.Lerp((Vector2)_topRight.transform.position, (Vector2)_topRight.transform.position + disableOffset,
                Mathf.Clamp01((Time.time - _lastDisableTime) / disableLerpTime));
        }
    }

    public Vector2 bottomLeftCameraClamp
    {
        get{
            if (_lastDisableTime < 0.0f)
            {
                return _bottomLeft.transform.position;
            }

            float disableLerpTime = _disableExpand / _disableLerpSpeed;

            Vector2 disableOffset = new Vector2(_disableExpand, _disableExpand);
            // Same as the top-right case, but the corner moves down and left.
            return Vector2.Lerp((Vector2)_bottomLeft.transform.position, (Vector2)_bottomLeft.transform.position - disableOffset,
                Mathf.Clamp01((Time.time - _lastDisableTime) / disableLerpTime));
        }
    }

    public bool isValid
    {
        get
        {
            // True while enabled or while the expansion is still running; false once it has
            // reached full size.
            return (_lastDisableTime < 0.0f || (Time.time - _lastDisableTime) < _disableExpand / _disableLerpSpeed);
        }
    }

    void OnDrawGizmosSelected()
    {
        DrawClampFrame();
    }

    void OnDrawGizmos()
    {
        if (DrawGizmos)
            DrawClampFrame();
    }

    private void DrawClampFrame()
    {
        Gizmos.color = Color.grey;

        Vector2 disableOffset = new Vector2(_disableExpand, _disableExpand);
        Vector2 tr = ((Vector2) _topRight.position) + disableOffset;
        Vector2 bl = ((Vector2) _bottomLeft.position) - disableOffset;

        Vector2[] waypoints = new Vector2[] { tr, new Vector2(tr.x, bl.y), bl, new Vector2(bl.x, tr.y) };

        Gizmos.DrawLine(waypoints[0], waypoints[1]);
        Gizmos.DrawLine(waypoints[1], waypoints[2]);
        Gizmos.DrawLine(waypoints[2], waypoints[3]);
        Gizmos.DrawLine(waypoints[3], waypoints[0]);

        Gizmos.color = Color.red;

        tr = Application.isPlaying ? topRightCameraClamp : (Vector2) _topRight.position;
        bl = Application.isPlaying ? bottomLeftCameraClamp : (Vector2) _bottomLeft.position;

        waypoints = new Vector2[] { tr, new Vector2(tr.x, bl.y), bl, new Vector2(bl.x, tr.y) };

        Gizmos.DrawLine(waypoints[0], waypoints[1]);
        Gizmos.DrawLine(waypoints[1], waypoints[2]);
        Gizmos.DrawLine(waypoints[2], waypoints[3]);
        Gizmos.DrawLine(waypoints[3], waypoints[0]);
    }
}
