/*
 * Provides a CameraClamp rectangle from two corner transforms and registers it with the
 * exploration camera's controller when enabled. On disable it stays registered while the rectangle
 * shrinks toward its center. Each corner reaches the midpoint after _disableLerpTime seconds, at
 * which point isValid becomes false. Only OnDestroy unregisters it, and re-enabling restores the
 * full rectangle.
 */
using UnityEngine;

public class ClampCameraOnEnable : MonoBehaviour, CameraClamp
{
    public Transform _topRight, _bottomLeft;
    public float _disableLerpTime = 4.0f;
    private CameraController _cameraController;

    /// <summary>
    /// Negative while enabled; otherwise the Time.time of the last disable.
    /// </summary>
    private float _lastDisableTime;
    public static bool DrawGizmos = false;

    void OnEnable()
    {
        _lastDisableTime = -1.0f;

        if (_cameraController == null)
        {
            _cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        }

        if (_cameraController)
            _cameraController.AddCameraClamp(this);
    }

    void OnDisable()
    {
        _lastDisableTime = Time.time;
    }

    void OnDestroy()
    {
        if (_cameraController)
            _cameraController.RemoveCameraClamp(this);
    }

    public Vector2 topRightCameraClamp
    {
        get{
            if (_lastDisableTime < 0.0f)
            {
                return _topRight.transform.position;
            }
            // The 0.5 factor stops each corner at the midpoint. Example: with _disableLerpTime 4,
            // two seconds after disabling t = 0.25, so the top-right corner has covered a quarter
            // of the way toward the bottom-left one.
            return Vector2.Lerp((Vector2)_topRight.transform.position, (Vector2)_bottomLeft.transform.position,
                0.5f * Mathf.Clamp01((Time.time - _lastDisableTime) / _disableLerpTime));
        }
    }

    public Vector2 bottomLeftCameraClamp
    {
        get{
            if (_lastDisableTime < 0.0f)
            {
                return _bottomLeft.transform.position;
            }
            return Vector2.Lerp((Vector2)_bottomLeft.transform.position, (Vector2)_topRight.transform.position,
                0.5f * Mathf.Clamp01((Time.time - _lastDisableTime) / _disableLerpTime));
        }
    }

    public bool isValid
    {
        get
        {
            // False once the shrink is complete; true while enabled or still shrinking.
            return (_lastDisableTime < 0.0f || (Time.time - _lastDisableTime) < _disableLerpTime);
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
        Gizmos.color = Color.magenta;

        // Outside play mode the raw corners are drawn, since the animated values depend on
        // Time.time.
        Vector2 tr = Application.isPlaying ? topRightCameraClamp : (Vector2) _topRight.position;
        Vector2 bl = Application.isPlaying ? bottomLeftCameraClamp : (Vector2) _bottomLeft.position;

        Vector2[] waypoints = new Vector2[] { tr, new Vector2(tr.x, bl.y), bl, new Vector2(bl.x, tr.y) };

        Gizmos.DrawLine(waypoints[0], waypoints[1]);
        Gizmos.DrawLine(waypoints[1], waypoints[2]);
        Gizmos.DrawLine(waypoints[2], waypoints[3]);
        Gizmos.DrawLine(waypoints[3], waypoints[0]);
    }
}
