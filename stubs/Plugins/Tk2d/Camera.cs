// Stand-in for 2D Toolkit's camera (tk2dCamera, tk2dCameraSettings, tk2dCameraAnchor): derives the wrapped
// Camera's orthographic size from the native resolution, pixels per meter and zoom factor.
using UnityEngine;

[System.Serializable]
public class tk2dCameraSettings
{
    public float orthographicPixelsPerMeter = 100f;
}

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 960;
    public int nativeResolutionHeight = 640;
    [SerializeField] tk2dCameraSettings m_CameraSettings = new tk2dCameraSettings();
    [SerializeField] float m_ZoomFactor = 1f;

    public tk2dCameraSettings CameraSettings => m_CameraSettings;

    public Camera ScreenCamera => GetComponent<Camera>();

    public Vector2 NativeResolution => new Vector2(nativeResolutionWidth, nativeResolutionHeight);

    public Vector2 TargetResolution => new Vector2(Screen.width, Screen.height);

    public float ZoomFactor
    {
        get => m_ZoomFactor;
        set
        {
            m_ZoomFactor = Mathf.Max(0.0001f, value);
            UpdateCameraMatrix();
        }
    }

    public Rect ScreenExtents
    {
        get
        {
            float height = nativeResolutionHeight / (m_CameraSettings.orthographicPixelsPerMeter * m_ZoomFactor);
            Vector2 target = TargetResolution;
            float width = target.y > 0f ? height * target.x / target.y : height;
            return new Rect(-width * 0.5f, -height * 0.5f, width, height);
        }
    }

    void Awake() => UpdateCameraMatrix();

    /// <summary>
    /// Only the orthographic size is set here; 2D Toolkit's camera writes the Camera's projection
    /// matrix itself.
    /// </summary>
    public void UpdateCameraMatrix()
    {
        Camera camera = ScreenCamera;
        if (camera != null)
        {
            camera.orthographicSize = ScreenExtents.height * 0.5f;
        }
    }

    public Matrix4x4 ModifyBottom(float viewportBottom) => ModifyBottomFast(ScreenCamera.projectionMatrix, viewportBottom);

    public Matrix4x4 ModifyBottomFast(Matrix4x4 projection, float viewportBottom)
    {
        float bottom = (-1f - projection.m13) / projection.m11;
        float top = (1f - projection.m13) / projection.m11;
        bottom += viewportBottom * (top - bottom);
        if (top - bottom > 0f)
        {
            projection.m11 = 2f / (top - bottom);
            projection.m13 = -(top + bottom) / (top - bottom);
        }
        return projection;
    }
}

/// <summary>
/// Only keeps its camera and never moves the object, unlike 2D Toolkit's anchor, which places it at
/// a point of the camera's view.
/// </summary>
public class tk2dCameraAnchor : MonoBehaviour
{
    [SerializeField] protected bool _isChildOfCamera = true;
    [SerializeField] Camera m_AnchorCamera;

    public Camera AnchorCamera
    {
        get => m_AnchorCamera;
        set => m_AnchorCamera = value;
    }
}
