/*
 * Drives a 3D ocean camera from the main 2D tk2d camera. Each frame it shifts the ocean material's
 * texture offset (the z and w of _MainTex_ST) by how far the 2D camera moved and zoomed since the
 * last frame. It then aims at _lookAt and derives the field of view and orthographic size from the
 * zoom. The last-frame fields start at zero, so the first delta equals the camera's full position
 * and zoom.
 */
using UnityEngine;

public class FX_OceanCamera : MonoBehaviour
{

    public RenderTexture OceanRT;
    public Material _oceanMat;
    public float _xCamMovementToScroll;
    public AnimationCurve _yCamMovementToYScoll;
    public float _yTilt;
    public float _ZoomTo3DFovFactor;
    public AnimationCurve _ZoomToOrthoSize;
    public AnimationCurve _ZoomToYScroll;

    public Transform _lookAt;

    Camera _2dCam;
    Camera _cam;
    tk2dCamera _tk2dCam;
    private Vector3 _initPos;
    private float _2dCamLastFrameX;
    private float _2dCamLastFrameY;
    private float _2dCamLastFrameZoom;
    public float _travel;

    // Use this for initialization
    void Start()
    {
        // The render texture is published as the global _Ocean3DTex, so any shader can sample it.
        Shader.SetGlobalTexture("_Ocean3DTex", OceanRT);
        _2dCam = GameUtil.mainCamera;
        _tk2dCam = _2dCam.GetComponent<tk2dCamera>();
        _initPos = transform.position;
        _cam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        // we need to scroll the ocean based on the _2DCamera x value
        float camDeltaX = _2dCam.transform.position.x - _2dCamLastFrameX;
        float camDeltaY = _2dCam.transform.position.y - _2dCamLastFrameY;
        float camDeltaZoom = _tk2dCam.ZoomFactor - _2dCamLastFrameZoom;

        Vector4 oceanTiling = _oceanMat.GetVector("_MainTex_ST");
        // Horizontal movement is scaled by the current zoom and by _xCamMovementToScroll. _travel
        // is added every frame even when the camera is still, so with _travel 0.001 the offset
        // drifts 0.001 per frame.
        oceanTiling.z += camDeltaX * _tk2dCam.ZoomFactor * _xCamMovementToScroll + _travel;
        // Vertical scroll comes from the change in zoom and the change in y, each weighted by a
        // curve sampled at the current zoom.
        oceanTiling.w += camDeltaZoom * _ZoomToYScroll.Evaluate(_tk2dCam.ZoomFactor);
        oceanTiling.w += camDeltaY * _yCamMovementToYScoll.Evaluate(_tk2dCam.ZoomFactor);
        _oceanMat.SetVector("_MainTex_ST", oceanTiling);
        float yTilt = _2dCam.transform.position.y;

        transform.LookAt(_lookAt, Vector3.up);

        _2dCamLastFrameX = _2dCam.transform.position.x;
        _2dCamLastFrameY = _2dCam.transform.position.y;
        _2dCamLastFrameZoom = _tk2dCam.ZoomFactor;
        // For example, zoom 2 with a factor of 5 gives a field of view of 70 degrees.
        _cam.fieldOfView = 60f + _tk2dCam.ZoomFactor * _ZoomTo3DFovFactor;

        float orthoZoom = _ZoomToOrthoSize.Evaluate(_tk2dCam.ZoomFactor);
        _cam.orthographicSize = orthoZoom;
    }
}
