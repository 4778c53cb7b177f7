/*
 * SetPhotoModeBoundsToCurrentCameraBounds must run first: it records the camera's position and
 * screen extents as the start frame, and UpdateController does nothing until that size is set.
 * Each UpdateController call rescales the bounds relative to the start size and moves them, both
 * by unscaled time so they keep working at a time scale of zero. The pan is clamped to a circle
 * around the start position. TurnOffSFX and TurnSFXBackOn pair up through _sfxMuted, saving and
 * restoring the mixer level.
 */
using UnityEngine;

// Build mode's photo mode: the camera frames PhotoModeBounds, which starts on the current view; the player pans it
// (move stick) and zooms it (look stick, up zooms in) within limits, and the game's sound effects are muted meanwhile.
public class PhotoModeController : MonoBehaviour
{
    public float _panSpeed = 1f;
    public float _zoomSpeed = 1f;
    public float _minZoom = 0.5f;
    public float _maxZoom = 2f;
    public float _maxPanDistance = 30f;
    public string _sfxVolumeParameter = "SFXVolume";

    private Vector3 _startPosition;
    private Vector3 _startSize;
    private float _savedSFXVolume;
    private bool _sfxMuted;

    public tk2dCamera Camera { get; set; }
    public CameraController CameraController { get; set; }
    public CameraBounds PhotoModeBounds { get; set; }
    public PlayerController Controller { get; set; }

    public void SetPhotoModeBoundsToCurrentCameraBounds()
    {
        if (Camera == null || PhotoModeBounds == null)
        {
            return;
        }
        Rect extents = Camera.ScreenExtents;
        Vector3 position = Camera.transform.position;
        // Keeps the bounds' own z, so only x and y follow the camera.
        _startPosition = new Vector3(position.x, position.y, PhotoModeBounds.transform.position.z);
        _startSize = new Vector3(extents.width, extents.height, 0f);
        PhotoModeBounds.transform.position = _startPosition;
        // Centred on zero; the position lives in the bounds' transform, set just above.
        PhotoModeBounds._cameraBounds = new Bounds(Vector3.zero, _startSize);
    }

    public void UpdateController()
    {
        if (Controller == null || PhotoModeBounds == null || _startSize == Vector3.zero)
        {
            return;
        }
        float deltaTime = Time.unscaledDeltaTime;
        Bounds bounds = PhotoModeBounds._cameraBounds;
        float zoomInput = Controller.GetNormalizedDirection(InputType.LOOK_HORIZONTAL, InputType.LOOK_VERTICAL).y;
        // scale is the current height over the start height, shrunk by the zoom input (up zooms
        // in) and clamped to [1/_maxZoom, 1/_minZoom], which is [0.5, 2] with the defaults. For
        // example, scale 1 with input 1, speed 1 and dt 0.1 gives 0.9.
        float scale = Mathf.Clamp(bounds.size.y / _startSize.y * (1f - zoomInput * _zoomSpeed * deltaTime), 1f / _maxZoom, 1f / _minZoom);
        bounds.size = _startSize * scale;
        PhotoModeBounds._cameraBounds = bounds;

        Vector3 move = Controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
        // Pan speed is multiplied by the current height, so a pan covers the same share of the
        // frame at every zoom.
        Vector3 position = PhotoModeBounds.transform.position + move * (_panSpeed * bounds.size.y * deltaTime);
        Vector2 offset = position - _startPosition;
        // Limits the offset's length to _maxPanDistance. With the default 30, an offset of (40, 0)
        // becomes (30, 0). The Vector2 drops z, and adding back to _startPosition restores it.
        if (offset.magnitude > _maxPanDistance)
        {
            offset = offset.normalized * _maxPanDistance;
        }
        PhotoModeBounds.transform.position = _startPosition + (Vector3)offset;
    }

    public void TurnOffSFX()
    {
        // Without this check, a second call while muted would save -80 as the level to restore.
        if (_sfxMuted || GameUtil.audioSFX == null)
        {
            return;
        }
        GameUtil.audioSFX.audioMixer.GetFloat(_sfxVolumeParameter, out _savedSFXVolume);
        // -80 dB is the lowest level of a Unity audio mixer, which silences the group.
        GameUtil.audioSFX.audioMixer.SetFloat(_sfxVolumeParameter, -80f);
        _sfxMuted = true;
    }

    public void TurnSFXBackOn()
    {
        if (!_sfxMuted)
        {
            return;
        }
        GameUtil.audioSFX.audioMixer.SetFloat(_sfxVolumeParameter, _savedSFXVolume);
        _sfxMuted = false;
    }
}
