/*
 * Each LateUpdate, moves and zooms a child tk2dCamera so that every registered CameraBounds fits
 * in view. It then pushes the camera so the player's static bound stays inside an edge margin.
 * Finally it clamps the position to the union of active CameraClamps and then to the intersection
 * of active CameraRestrictions. A removed follow bound with a non-negative decay time leaves a
 * DecayingCameraBound that shrinks toward the followed area over its decay time; until then it
 * still widens framing, takes part in speed selection and can widen the clamp area. Camera speed
 * is chosen by bound priority and eased over time, and zoom is derived from the framed rectangle's
 * size. A debug manual mode replaces all of this with input-driven panning, zooming, target
 * cycling and PlayerPrefs save slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Rewired;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Lower limit for the zoom factor that MoveCamera applies, used only while no ChangeMinZoom
    /// entry is registered.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float _minZoom = 0.2f;
    [Range(0.0f, 2.0f)]
    public float _maxZoom = 1.0f;
    /// <summary>
    /// Sets how far the player may drift from the screen centre: the allowed offset is 0.5 * (1 -
    /// ratio) of the screen size, so 0.15 lets the player sit 42.5% of the width or height from the
    /// centre before the camera is pushed.
    /// </summary>
    [Range(-1.0f ,1.0f)]
    [SerializeField]
    private float _characterEdgeRatio = 0.15f;
    /// <summary>
    /// Multiplied by the speed modifier and the blended frame time to give the per-frame lerp
    /// fraction; at 60 fps and modifier 1 that is 10 * 1/60 ≈ 0.167, so each edge covers about 17%
    /// of its remaining distance per frame.
    /// </summary>
    public float _cameraAdjustRate = 10.0f;
    /// <summary>
    /// Default easing duration in seconds for speed changes when no winning bound supplies its own
    /// time.
    /// </summary>
    public float _speedModifierAdjustTime = 2.0f;
    public float _debugCameraZoomMultiplier = 1.0f;

    [SerializeField]
    private bool _debugManualMode = false;

    /// <summary>
    /// Index 0 is the main bound whenever the player's static bound is inactive; AddFollowObject
    /// keeps player-owned bounds at the front.
    /// </summary>
    private List<CameraBounds> _followObjects = new List<CameraBounds>();
    private List<DecayingCameraBound> _decayingBounds = new List<DecayingCameraBound>();
    private tk2dCamera _camera;

    private float _speedModifier = 1.0f;
    private float _targetSpeedModifier = 1.0f;
    /// <summary>
    /// Value the speed easing starts from; MoveCamera blends from it to _targetSpeedModifier while
    /// _speedAdjustTimer counts down to zero.
    /// </summary>
    private float _previousSpeedModifier = 0.0f;
    private float _speedAdjustTimer = 0.0f;
    /// <summary>
    /// Duration the current easing was started with; it is the divisor of the SmoothStep progress
    /// in MoveCamera.
    /// </summary>
    private float _usedSpeedModifierAdjustTime = -1.0f;
    private float _usedCharacterBias = 0.0f;
    private int _usedSpeedPriority;
    /// <summary>
    /// Reset from the inspector edge ratio every LateUpdate, and raised inside ClampCamera when the
    /// player is outside the margin on both axes.
    /// </summary>
    private float _usedClampFactor = 0.0f;
    /// <summary>
    /// Reference frame time that MoveCamera blends halfway with the real frame time, which damps
    /// how much frame-rate swings change the follow speed.
    /// </summary>
    private const float TARGET_DELTATIME = (1.0f / 60.0f);
    /// <summary>
    /// Stacked overrides: the largest max-zoom entry and the smallest min-zoom entry win, and the
    /// largest edge change wins; values may repeat and each Remove drops one entry.
    /// </summary>
    private List<ChangeMaxZoom> _maxZoomChanges = new List<ChangeMaxZoom>();
    private List<ChangeMinZoom> _minZoomChanges = new List<ChangeMinZoom>();
    private List<float> _characterEdgeChanges = new List<float>();
    private List<float> _characterBiasChanges = new List<float>();

    /// <summary>
    /// Used when no follow or decaying bound yields a non-negative speed modifier.
    /// </summary>
    private float _defaultSpeedModifier = 1.0f;

    public float defaultSpeedModifier
    {
        get
        {
            return _defaultSpeedModifier;
        }
        set
        {
            _defaultSpeedModifier = value;
        }
    }

    public bool forcePlayerInCamera
    {
        get { return _forcePlayerInCamera; }
        set { _forcePlayerInCamera = value; }
    }

    /// <summary>
    /// While true and the player's static bound is active, ClampCamera pushes the camera to keep
    /// the player inside the edge margin.
    /// </summary>
    public bool _forcePlayerInCamera = true;
    /// <summary>
    /// Cleared whenever forcing is off or the player's bound is inactive. The camera is not pushed
    /// again until a frame in which no correction is needed, so re-enabling forcing does not jerk
    /// the camera toward a far-away player.
    /// </summary>
    private bool _isPlayerLockedInCamera = true;
    /// <summary>
    /// Hold the union of all valid CameraClamps from the last ClampCamera run; they are overwritten
    /// there whenever any clamp is active.
    /// </summary>
    private Vector2 _topRightClamp;
    private Vector2 _bottomLeftClamp;

    /// <summary>
    /// The largest registered edge change overrides the serialized ratio; with no changes the
    /// inspector value is used.
    /// </summary>
    public float characterEdgeRatio
    {
        get
        {
            if (_characterEdgeChanges.Count > 0)
            {
                return _characterEdgeChanges.Max();
            }
            else
            {
                return _characterEdgeRatio;
            }
        }
    }

    /// <summary>
    /// Returns the live list, so callers that add to it directly bypass the player-first ordering
    /// of AddFollowObject.
    /// </summary>
    public List<CameraBounds> followObjects
    {
        get
        {
            return _followObjects;
        }
    }

    public List<DecayingCameraBound> decayingBounds
    {
        get
        {
            return _decayingBounds;
        }
    }

    /// <summary>
    /// Clamps combine by union, restrictions by intersection, and forced speeds by last-added-wins.
    /// </summary>
    private List<CameraClamp> _activeCameraClamps = new List<CameraClamp>();
    private List<CameraRestriction> _activeCameraRestrictions = new List<CameraRestriction>();
    private List<float> _forceSpeedModifiers = new List<float>();

    public Vector2 TopRightClamp
    {
        get
        {
            return _topRightClamp;
        }
        set
        {
            _topRightClamp = value;
        }
    }

    public Vector2 BottomLeftClamp
    {
        get
        {
            return _bottomLeftClamp;
        }
        set
        {
            _bottomLeftClamp = value;
        }
    }

    /// <summary>
    /// The tk2dCamera must exist on this object or a child, since every later step reads its
    /// ScreenExtents or ZoomFactor. ResetCamera is hooked to level readiness, and one normal update
    /// runs immediately.
    /// </summary>
    private void Awake()
    {
        _camera = this.GetComponentInChildren<tk2dCamera>();

        this._targetSpeedModifier = _speedModifier;

        LevelTransitioner.GetInstance().LevelReady += ResetCamera;

        UpdateController();
    }

    /// <summary>
    /// LateUpdate runs after Unity's Update calls for the frame, so the camera frames positions the
    /// followed objects have already reached.
    /// </summary>
    private void LateUpdate()
    {
        // Resets the player margin from the serialized field; ClampCamera compares against it and
        // may widen it for this frame only.
        _usedClampFactor = 0.5f * (1.0f - this._characterEdgeRatio);

        if (_debugManualMode)
        {
            DebugUpdateController();
        }
        else
        {
            UpdateController();
        }        
    }

    /// <summary>
    /// Runs three corrections in order: push toward the player, fit inside the clamp union, then
    /// fit inside the restriction intersection. Because restrictions are applied last, they win
    /// over clamps.
    /// </summary>
    private void ClampCamera()
    {
        // With the edge ratio within its [-1, 1] inspector range the reset factor is between 0 and
        // 1, so this branch is normally taken.
        if (this._usedClampFactor <= 1.0f)
        {
            if (this._forcePlayerInCamera && GameUtil.PlayerStaticCameraBounds.gameObject.activeInHierarchy)
            {
                Vector3 oldposition = this.transform.position;

                Vector3 playerPosition = GameUtil.PlayerStaticCameraBounds.transform.position + GameUtil.PlayerStaticCameraBounds._cameraBounds.center;
                // Positions at y >= 800 are shifted down by 1000 here, in UpdateCamera and in
                // AddDecayingCameraBound; these adjustments must stay consistent.
                if (playerPosition.y >= 800.0f)
                {
                    playerPosition.y -= 1000.0f;
                }

                Vector3 playerOffset = playerPosition - oldposition;

                float cameraHalfEdgeRatio = 0.5f * (1.0f - this.characterEdgeRatio);
                // Overshoot beyond the margin per axis. Example: width 20, ratio 0.15 gives an
                // allowed 8.5, so a player 10 units right yields xoffset 1.5 and the camera moves
                // 1.5 right.
                float xoffset = Mathf.Abs(playerOffset.x) - cameraHalfEdgeRatio * _camera.ScreenExtents.width;
                float yoffset = Mathf.Abs(playerOffset.y) - cameraHalfEdgeRatio * _camera.ScreenExtents.height;

                // Inside the margin on both axes means no movement; the factor is only recorded,
                // computed from the property, which honours edge changes.
                if (xoffset <= 0.0f && yoffset <= 0.0f)
                {
                    this._usedClampFactor = cameraHalfEdgeRatio;
                }
                else
                {
                    // The margin grows to the player's relative distance on the less-exceeded
                    // axis. Example: width 20, height 10, factor 0.425, player at (10, 6) gives
                    // min(0.5, 0.6) = 0.5. The x correction becomes 10 - 10 = 0 and y becomes 6 -
                    // 5 = 1, so only the farther-out axis is corrected this frame.
                    this._usedClampFactor = Mathf.Max(this._usedClampFactor, Mathf.Min(Mathf.Abs(playerOffset.x) / _camera.ScreenExtents.width, Mathf.Abs(playerOffset.y) / _camera.ScreenExtents.height));
                    xoffset = Mathf.Abs(playerOffset.x) - this._usedClampFactor * _camera.ScreenExtents.width;
                    yoffset = Mathf.Abs(playerOffset.y) - this._usedClampFactor * _camera.ScreenExtents.height;
                }

                oldposition.x += Mathf.Sign(playerOffset.x) * Mathf.Max(0.0f, xoffset);
                oldposition.y += Mathf.Sign(playerOffset.y) * Mathf.Max(0.0f, yoffset);

                // Moving only while locked means the push resumes only after a frame that needed
                // no correction.
                if (oldposition != this.transform.position)
                {
                    if (this._isPlayerLockedInCamera)
                    {
                        this.transform.position = oldposition;
                    }
                }
                else
                {
                    this._isPlayerLockedInCamera = true;
                }
            }
            else
            {
                this._isPlayerLockedInCamera = false;
            }
        }
        else
        {
            this._isPlayerLockedInCamera = false;
        }
        
        // Drops clamps that report themselves invalid, such as decaying bounds whose timer has
        // passed their decay time.
        _activeCameraClamps.RemoveAll(p => !p.isValid);

        if (_activeCameraClamps.Count > 0)
        {
            // Starts from the first clamp and widens outward, so the result is the smallest
            // rectangle containing every clamp.
            _bottomLeftClamp = _activeCameraClamps[0].bottomLeftCameraClamp;
            _topRightClamp = _activeCameraClamps[0].topRightCameraClamp;

            for (int i = 1; i < _activeCameraClamps.Count; i++)
            {
                _bottomLeftClamp.x = Mathf.Min(_activeCameraClamps[i].bottomLeftCameraClamp.x, _bottomLeftClamp.x);
                _bottomLeftClamp.y = Mathf.Min(_activeCameraClamps[i].bottomLeftCameraClamp.y, _bottomLeftClamp.y);
                _topRightClamp.x = Mathf.Max(_activeCameraClamps[i].topRightCameraClamp.x, _topRightClamp.x);
                _topRightClamp.y = Mathf.Max(_activeCameraClamps[i].topRightCameraClamp.y, _topRightClamp.y);
            }

            // Keeps the screen edges inside the union rectangle. Example: union x from 0 to 30
            // with width 20 limits the centre to 10..20. If the union is narrower than the screen,
            // the later Max wins and the left or bottom edge is respected.
            Vector2 clampedCamera = this.transform.position;
            clampedCamera.x = Mathf.Min(clampedCamera.x, _topRightClamp.x - this._camera.ScreenExtents.width * 0.5f);
            clampedCamera.x = Mathf.Max(clampedCamera.x, _bottomLeftClamp.x + this._camera.ScreenExtents.width * 0.5f);
            clampedCamera.y = Mathf.Min(clampedCamera.y, _topRightClamp.y - this._camera.ScreenExtents.height * 0.5f);
            clampedCamera.y = Mathf.Max(clampedCamera.y, _bottomLeftClamp.y + this._camera.ScreenExtents.height * 0.5f);
            this.transform.position = clampedCamera;
        }

        // Restrictions narrow inward instead, so the camera must fit inside every restriction at
        // once.
        _activeCameraRestrictions.RemoveAll(p => !p.isValid);

        if (_activeCameraRestrictions.Count > 0)
        {
            Vector2 topRightClampRestrict = _activeCameraRestrictions[0].topRightCameraClamp;
            Vector2 bottomLeftClampRestrict = _activeCameraRestrictions[0].bottomLeftCameraClamp;

            for (int i = 1; i < _activeCameraRestrictions.Count; i++)
            {
                bottomLeftClampRestrict.x = Mathf.Max(_activeCameraRestrictions[i].bottomLeftCameraClamp.x, bottomLeftClampRestrict.x);
                bottomLeftClampRestrict.y = Mathf.Max(_activeCameraRestrictions[i].bottomLeftCameraClamp.y, bottomLeftClampRestrict.y);
                topRightClampRestrict.x = Mathf.Min(_activeCameraRestrictions[i].topRightCameraClamp.x, topRightClampRestrict.x);
                topRightClampRestrict.y = Mathf.Min(_activeCameraRestrictions[i].topRightCameraClamp.y, topRightClampRestrict.y);
            }

            Vector2 clampedCamera = this.transform.position;
            clampedCamera.x = Mathf.Min(clampedCamera.x, topRightClampRestrict.x - this._camera.ScreenExtents.width * 0.5f);
            clampedCamera.x = Mathf.Max(clampedCamera.x, bottomLeftClampRestrict.x + this._camera.ScreenExtents.width * 0.5f);
            clampedCamera.y = Mathf.Min(clampedCamera.y, topRightClampRestrict.y - this._camera.ScreenExtents.height * 0.5f);
            clampedCamera.y = Mathf.Max(clampedCamera.y, bottomLeftClampRestrict.y + this._camera.ScreenExtents.height * 0.5f);
            this.transform.position = clampedCamera;
        }
    }

    /// <summary>
    /// Order matters. Expired decaying bounds go first so they no longer contribute; speed is
    /// chosen before MoveCamera reads it; clamping comes last so the lerped position still respects
    /// clamps.
    /// </summary>
    private void UpdateController()
    {
        UpdateDecayingBounds();
        CalculateSpeedModifier();
        UpdateCamera(false);

        // Only relevant for the call from Awake, since LateUpdate never calls this method in
        // manual mode.
        if (!_debugManualMode)
        {
            ClampCamera();
        }
    }

    private CameraController.DebugCameraSetting _activeDebugSettings = new CameraController.DebugCameraSetting();

    /// <summary>
    /// Keys are the caller's prefix plus "x", "y", "id" and "zoom"; Load keeps the current value
    /// for any key not stored.
    /// </summary>
    public class DebugCameraSetting
    {
        public Vector2 _debugCameraOffset = Vector2.zero;
        public int _debugCameraTargetId = -1;
        public float _zoomFactor = 1.0f;

        public void Save(string key)
        {
            PlayerPrefs.SetFloat(key + "x", this._debugCameraOffset.x);
            PlayerPrefs.SetFloat(key + "y", this._debugCameraOffset.y);
            PlayerPrefs.SetInt(key + "id", this._debugCameraTargetId);
            PlayerPrefs.SetFloat(key + "zoom", this._zoomFactor);
            PlayerPrefs.Save();
        }

        public void Load(string key)
        {
            this._debugCameraOffset.x = PlayerPrefs.GetFloat(key + "x", this._debugCameraOffset.x);
            this._debugCameraOffset.y = PlayerPrefs.GetFloat(key + "y", this._debugCameraOffset.y);
            this._debugCameraTargetId = PlayerPrefs.GetInt(key + "id", this._debugCameraTargetId);
            this._zoomFactor = PlayerPrefs.GetFloat(key + "zoom", this._zoomFactor);
        }
    }

    /// <summary>
    /// Write-only. Switching captures the current position as the offset with no target, so the
    /// view does not jump.
    /// </summary>
    public bool debugManualMode
    {
        set
        {
            _debugManualMode = value;
            UpdateDebugCamera();
        }
    }

    private Transform _debugFollowObject;
    private void UpdateDebugCamera()
    {
        this._activeDebugSettings._debugCameraOffset = this.transform.position;
        this._activeDebugSettings._debugCameraTargetId = -1;
        this._debugFollowObject = null;
    }

    /// <summary>
    /// Replaces normal following with input control. The new position is the followed transform's
    /// position (or the origin) plus the offset, with z preserved.
    /// </summary>
    private void DebugUpdateController()
    {
        PlayerController player = GameUtil.MainPlayerController;

        Vector2 changeZoomVec = player.GetRawDirection(InputType.CAMERA_DEBUG_ZOOM, InputType.CAMERA_DEBUG_ZOOM);
        // The change is proportional to the current zoom, so holding the input scales zoom
        // exponentially; full input with multiplier 1 multiplies it by about e per second.
        _camera.ZoomFactor += changeZoomVec.x * _camera.ZoomFactor * _debugCameraZoomMultiplier * Time.deltaTime;

        if (player.GetActionStart(InputType.CAMERA_DEBUG_CHANGE_TARGET))
        {
            this._activeDebugSettings._debugCameraOffset = Vector2.zero;
            // From -1 the first press gives 0, which follows nothing; later presses follow
            // characters 1, 2 and so on. Index 0 is reached only by wrapping past the end.
            this._activeDebugSettings._debugCameraTargetId += 1;
            this.UpdateDebugCharacterFocus();
        }

        if (player.GetActionStart(InputType.CAMERA_DEBUG_REMOVE_TARGET))
        {
            this._activeDebugSettings._debugCameraTargetId = -1;
            this._activeDebugSettings._debugCameraOffset = this.transform.position;
            this._debugFollowObject = null;
        }

        // While the save or load action is held, the first keyboard key pressed names the slot,
        // for example prefix "DebugCamera" plus the KeyCode name.
        if (player.GetAction(InputType.CAMERA_DEBUG_SAVE))
        {
            var poll = ReInput.controllers.Keyboard.PollForFirstButtonDown();
            if (this.IsPolledKeyValidForDebugSaveLoad(poll))
            {
                this._activeDebugSettings._zoomFactor = _camera.ZoomFactor;
                this._activeDebugSettings.Save("DebugCamera" + poll.keyboardKey.ToString());
            }
        }

        if (player.GetAction(InputType.CAMERA_DEBUG_LOAD))
        {
            var poll = ReInput.controllers.Keyboard.PollForFirstButtonDown();
            if (this.IsPolledKeyValidForDebugSaveLoad(poll))
            {
                this._activeDebugSettings.Load("DebugCamera" + poll.keyboardKey.ToString());
                this._camera.ZoomFactor = this._activeDebugSettings._zoomFactor;
                this.UpdateDebugCharacterFocus();
            }
        }

        // Full stick input pans at 26 world units per second.
        _activeDebugSettings._debugCameraOffset += 26.0f * Time.deltaTime * player.GetRawDirection(InputType.CAMERA_DEBUG_HORIZONTAL, InputType.CAMERA_DEBUG_VERTICAL);

        var cameraPosition = (_debugFollowObject != null ? (Vector2) (_debugFollowObject.position) : Vector2.zero) + _activeDebugSettings._debugCameraOffset;
        this.transform.position = new Vector3(cameraPosition.x, cameraPosition.y, this.transform.position.z);
    }

    private bool IsPolledKeyValidForDebugSaveLoad(ControllerPollingInfo poll)
    {
        // Requires a successful poll and rejects S, L and either Shift as slot keys.
        return poll.success && 
            poll.keyboardKey != KeyCode.S && 
            poll.keyboardKey != KeyCode.L && 
            poll.keyboardKey != KeyCode.LeftShift && 
            poll.keyboardKey != KeyCode.RightShift;
    }

    /// <summary>
    /// An id at or past the character count wraps to 0 and follows the first character found; with
    /// no characters the follow target becomes null.
    /// </summary>
    private void UpdateDebugCharacterFocus()
    {
        if (_activeDebugSettings._debugCameraTargetId > 0)
        {
            Character[] characters = FindObjectsOfType<Character>();
            if (_activeDebugSettings._debugCameraTargetId >= characters.Length)
            {
                _activeDebugSettings._debugCameraTargetId = 0;
            }

            this._debugFollowObject = characters.Length > 0 ? characters[_activeDebugSettings._debugCameraTargetId].transform : null;
        }
        else
        {
            this._debugFollowObject = null;
        }
    }

    /// <summary>
    /// Runs when a level is ready. Decaying bounds may also sit in the clamp list, so they are
    /// taken out of it before the decaying list is cleared. Null clamps and decaying clamps whose
    /// GameObject was destroyed are then removed, and the exploration camera's LUT cache is cleared
    /// if it has a ColorCorrectionLookup.
    /// </summary>
    private void ResetCamera()
    {
        foreach (var cameraClamp in _decayingBounds)
        {
            _activeCameraClamps.Remove(cameraClamp);
        }

        _decayingBounds.Clear();

        if (_activeCameraClamps.Count > 0)
        {
            _activeCameraClamps.RemoveAll(p => p == null || (p is DecayingCameraBound decayingBound && decayingBound.cameraBoundsGo == null));
        }

        var lutCamera = GameUtil.ExplorationCamera.GetComponent<ColorCorrectionLookup>(); 
        if (lutCamera != null)
        {
            lutCamera.ClearLutCache();
        }
    }

    private void UpdateDecayingBounds()
    {
        foreach (var cameraClamp in _decayingBounds)
        {
            cameraClamp.decayTimer += Time.deltaTime;
        }
        // A bound expires once its timer exceeds decayTime; its clamp entry is dropped in
        // ClampCamera later that frame, since isValid uses the same test.
        _decayingBounds.RemoveAll(p => p.decayTimer > p.decayTime);
    }

    /// <summary>
    /// Lerps the camera rectangle toward newBounds (or copies it when snapping), then derives a
    /// zoom factor that makes that rectangle fill the screen.
    /// </summary>
    private void MoveCamera(Bounds newBounds, bool snapCamera)
    {
        // When paused, position, zoom and the speed easing timer stay unchanged.
        if (Time.deltaTime == 0.0f)
        {
            return;
        }

        // Frames shorter than 0.026 s use the raw delta; longer frames use smoothDeltaTime so a
        // single spike does not cause a large jump.
        float timeModifier = (Time.deltaTime < 0.026f) ? Time.deltaTime : Time.smoothDeltaTime;

        Rect boundsRect = _camera.ScreenExtents;
        boundsRect.center = this.transform.position;

        Rect moveToRect = boundsRect;

        if (snapCamera)
        {
            moveToRect.center = newBounds.center;
            moveToRect.size = newBounds.size;
        }
        else
        {
            if (_speedAdjustTimer > 0.0f)
            {
                // Progress runs from 1 to 0 as the timer counts down, so the speed eases from the
                // previous value to the target value.
                this._speedModifier = Mathf.SmoothStep(this._targetSpeedModifier, this._previousSpeedModifier, this._speedAdjustTimer / _usedSpeedModifierAdjustTime);
                this._speedAdjustTimer -= timeModifier;
            }
            else
            {
                this._speedModifier = this._targetSpeedModifier;
            }

            // Example: at 30 fps (0.0333 s) the blend is about 0.025 rather than 0.0333, halving
            // the effect of the lower frame rate.
            float usedAdjustDeltaTime = Mathf.Lerp(TARGET_DELTATIME, timeModifier, 0.5f);

            float cameraTimedSpeedRate = _cameraAdjustRate * this._speedModifier * usedAdjustDeltaTime;
            // Each edge is lerped separately, so the rectangle's position and size both converge;
            // Mathf.Lerp clamps the fraction, so a rate product of 1 or more snaps.
            moveToRect.xMin = Mathf.Lerp(boundsRect.xMin, newBounds.min.x, cameraTimedSpeedRate);
            moveToRect.xMax = Mathf.Lerp(boundsRect.xMax, newBounds.max.x, cameraTimedSpeedRate);
            moveToRect.yMin = Mathf.Lerp(boundsRect.yMin, newBounds.min.y, cameraTimedSpeedRate);
            moveToRect.yMax = Mathf.Lerp(boundsRect.yMax, newBounds.max.y, cameraTimedSpeedRate);
        }

        this.transform.position = new Vector3(moveToRect.center.x, moveToRect.center.y, this.transform.position.z);

        // Zoom needed to fit the width at the target aspect ratio, compared with the zoom needed
        // to fit the height; the larger one is used so both fit. Example: height 14.4, native
        // height 720 and 100 pixels per meter give 0.02 * 100 = 2, so the factor is 0.5 before
        // clamping to the current limits.
        float zoomfactorForWidth = moveToRect.size.x / (_camera.nativeResolutionHeight * ((float) _camera.TargetResolution.x / (float) _camera.TargetResolution.y));
        float zoomfactorForHeight = moveToRect.size.y / (_camera.nativeResolutionHeight);
        float newZoom = (Mathf.Max(zoomfactorForWidth, zoomfactorForHeight) * _camera.CameraSettings.orthographicPixelsPerMeter);
        float newZoomFactor = (1.0f / newZoom);
        _camera.ZoomFactor = Mathf.Clamp(newZoomFactor, this.GetCurrentMinZoom(), this.GetCurrentMaxZoom());
    }

    /// <summary>
    /// Builds the world-space union of the main bound, the other follow bounds and the fading
    /// decaying bounds, then hands it to MoveCamera. It returns early whenever the follow list is
    /// empty, even if the player's static bound is active.
    /// </summary>
    public void UpdateCamera(bool snapCamera)
    {
        if (this._followObjects.Count == 0)
            return;

        if (snapCamera)
        {
            // Snapping discards fading bounds so the snapped view contains only live ones.
            _decayingBounds.Clear();
        }

        bool useStaticBound = GameUtil.PlayerStaticCameraBounds != null && GameUtil.PlayerStaticCameraBounds.gameObject.activeInHierarchy;

        // Prefers the player's static bound when active; otherwise the first follow object, which
        // is player-owned if any such bound was added.
        CameraBounds cameraBoundsMain = (useStaticBound ? GameUtil.PlayerStaticCameraBounds : this._followObjects[0]); 

        // initial
        var startingBounds = cameraBoundsMain._cameraBounds;
        var startingTransform = cameraBoundsMain.transform;
        var center = startingTransform.TransformPoint(startingBounds.center);

        if (center.y >= 800.0f)
        {
            center.y -= 1000.0f;
        }

        startingBounds.center = center;

        // Extents are scaled by the transform's x and y lossy scale; z extent is kept unscaled.
        // The Bounds constructor takes a size, hence the doubling.
        startingBounds.extents = new Vector3(startingBounds.extents.x * startingTransform.lossyScale.x, 
                                             startingBounds.extents.y * startingTransform.lossyScale.y,
                                             startingBounds.extents.z);
                                                      
        Bounds oldBounds = new Bounds(startingBounds.center, startingBounds.extents * 2.0f);

        for (int i = 0; i < this._followObjects.Count; i++)
        {
            CameraBounds cameraBound = _followObjects[i];
            // The main bound is already the seed of the union, so it is skipped here.
            if (cameraBound == cameraBoundsMain)
                continue;

            var targetBounds = cameraBound._cameraBounds;
            var targetTransform = cameraBound.transform;
            center = targetTransform.TransformPoint(targetBounds.center);

            if (center.y >= 800.0f)
            {
                center.y -= 1000.0f;
            }

            targetBounds.center = center;
            targetBounds.extents = new Vector3(targetBounds.extents.x * targetTransform.lossyScale.x,
                                               targetBounds.extents.y * targetTransform.lossyScale.y,
                                               targetBounds.extents.z);

            oldBounds.Encapsulate(targetBounds);
        }

        // Centre of the live bounds only, taken before any decaying bound is added; fading bounds
        // slide toward it.
        var debugBounds = oldBounds.center;

        foreach (var cameraClamp in _decayingBounds)
        {
            // Damp falls smoothly from 1 to 0 over the decay time, moving each bound from its
            // captured rectangle to a zero-size point at the live centre. Its clamp rectangle
            // shrinks too, even when it does not widen framing.
            var damp = Mathf.SmoothStep(1.0f, 0.0f, (cameraClamp.decayTimer / cameraClamp.decayTime));
            cameraClamp.bounds.center = Vector3.Lerp(debugBounds, cameraClamp.initialPosition, damp);
            cameraClamp.bounds.extents = Vector3.Lerp(Vector3.zero, cameraClamp.initialExtent, damp);

            if (!cameraClamp.onlyAffectClampAndSpeed)
            {
                oldBounds.Encapsulate(cameraClamp.bounds);
            }
        }

        MoveCamera(oldBounds, snapCamera);
    }

    /// <summary>
    /// Bounds under the player object go to the front so they can act as the main bound; no
    /// duplicate check, so adding twice yields two entries.
    /// </summary>
    public void AddFollowObject(CameraBounds cameraBounds)
    {
        if (cameraBounds.transform.IsChildOf(GameUtil.PlayerObject.transform))
        {
            _followObjects.Insert(0, cameraBounds);
        }
        else
        {
            _followObjects.Add(cameraBounds);
        }
    }

    /// <summary>
    /// Removes one entry. A non-negative decay time turns the removed bound into a fading bound
    /// instead of dropping it from view at once.
    /// </summary>
    public void RemoveFollowObject(CameraBounds cameraBounds)
    {
        _followObjects.Remove(cameraBounds);

        if (cameraBounds._boundDecayTime >= 0.0f && cameraBounds != null)
        {
            AddDecayingCameraBound(cameraBounds);
        }
    }

    /// <summary>
    /// A registered forced speed (last one added) applies immediately. Otherwise the lowest
    /// _speedPriority wins. Among equal priorities the higher modifier wins, and any bound replaces
    /// a current choice of exactly 1.0.
    /// </summary>
    private void CalculateSpeedModifier()
    {
        if (this._forceSpeedModifiers.Count > 0)
        {
            this._speedModifier = this._forceSpeedModifiers[this._forceSpeedModifiers.Count - 1];
            this._targetSpeedModifier = this._speedModifier;
            this._speedAdjustTimer = 0.0f;
            return;
        }

        float newModifier = 0.0f;
        bool immediateSpeedAdjust = true;
        float newPreviousModifier = -1.0f;
        this._usedSpeedModifierAdjustTime = this._speedModifierAdjustTime;
        this._usedSpeedPriority = int.MaxValue;

        foreach (CameraBounds cameraBound in _followObjects)
        {
            if (cameraBound._speedPriority < this._usedSpeedPriority)
            {
                newModifier = cameraBound._cameraSpeedModifier;
                this._usedSpeedPriority = cameraBound._speedPriority;
                newPreviousModifier = cameraBound._inStartingSpeedModifier;

                // Advanced bounds with a non-negative in-time ease in over that time instead of
                // allowing an instant slowdown.
                if (cameraBound._advancedOptions && cameraBound._inSpeedAdjustTime >= 0.0f)
                {
                    immediateSpeedAdjust = false;
                    this._usedSpeedModifierAdjustTime = cameraBound._inSpeedAdjustTime;
                }
            }
            else if (cameraBound._speedPriority == this._usedSpeedPriority)
            {
                if (cameraBound._cameraSpeedModifier > newModifier || newModifier == 1.0f)
                {
                    newModifier = cameraBound._cameraSpeedModifier;
                    newPreviousModifier = cameraBound._inStartingSpeedModifier;

                    if (cameraBound._advancedOptions && cameraBound._inSpeedAdjustTime >= 0.0f)
                    {
                        immediateSpeedAdjust = false;
                        this._usedSpeedModifierAdjustTime = cameraBound._inSpeedAdjustTime;
                    }
                }
            }
        }

        // Decaying bounds override only with a strictly lower priority number; they use their out
        // modifier unless it is -1, and cancel any starting modifier.
        foreach (DecayingCameraBound cameraBound in _decayingBounds)
        {
            float cameraBoundSpeed = cameraBound.outCameraSpeedModifier == -1.0f ? cameraBound.cameraSpeedModifier : cameraBound.outCameraSpeedModifier;
            if (cameraBound.speedPriority < this._usedSpeedPriority)
            {
                newModifier = cameraBoundSpeed;
                this._usedSpeedPriority = cameraBound.speedPriority;

                if (cameraBound.outSpeedAdjustTime >= 0.0f)
                {
                    this._usedSpeedModifierAdjustTime = cameraBound.outSpeedAdjustTime;
                }

                newPreviousModifier = -1.0f;
                immediateSpeedAdjust = true;
            }
        }

        // A negative result, including -1 from a decaying bound, falls back to
        // defaultSpeedModifier.
        newModifier = (newModifier >= 0.0f) ? newModifier : this.defaultSpeedModifier;

        // Restarts easing when the target changes, or when a positive starting modifier differs
        // from the previous or target value.
        if (newModifier != this._targetSpeedModifier || newPreviousModifier > 0.0f && (newPreviousModifier != this._previousSpeedModifier || newPreviousModifier != this._targetSpeedModifier))
        {
            this._previousSpeedModifier = ((newPreviousModifier > 0.0f) ? newPreviousModifier : this._speedModifier);
            this._targetSpeedModifier = newModifier;

            // Only slowing down with no starting modifier is immediate. Example: current 1, new
            // 0.5 snaps to 0.5, while new 2 eases from 1 to 2 over the adjust time.
            if (immediateSpeedAdjust && newModifier < this._speedModifier && newPreviousModifier <= 0.0f)
            {
                this._speedModifier = newModifier;
                this._speedAdjustTimer = 0.0f;
            }
            else
            {
                this._speedAdjustTimer = this._usedSpeedModifierAdjustTime;
            }
        }
    }

    /// <summary>
    /// True when all four XY corners of the bound lie within the view rectangle around this
    /// transform; a null transform treats the bounds as world space.
    /// </summary>
    private bool IsInCamera(Transform boundsTransform, Bounds cameraBounds)
    {
        Bounds inBounds = cameraBounds;

        if (boundsTransform != null)
        {
            inBounds.center = boundsTransform.TransformPoint(inBounds.center);
            inBounds.extents = new Vector3(inBounds.extents.x * boundsTransform.lossyScale.x,
                                           inBounds.extents.y * boundsTransform.lossyScale.y,
                                           inBounds.extents.z);
        }

        Vector3 s1 = new Vector3(inBounds.min.x, inBounds.max.y, inBounds.max.z);
        Vector3 s2 = new Vector3(inBounds.max.x, inBounds.min.y, inBounds.max.z);

        Rect cameraRect = _camera.ScreenExtents;
        cameraRect.position = (Vector2)this.transform.position - new Vector2(cameraRect.width * 0.5f, cameraRect.height * 0.5f);

        return (cameraRect.Contains(s1) && cameraRect.Contains(s2) && cameraRect.Contains(inBounds.max) && cameraRect.Contains(inBounds.min));
    }

    public bool IsObjectInCamera(Transform objectToTest, bool correctForInside)
    {
        Vector3 objectPosition = objectToTest.position;

        // Uses a strict > 800 test, unlike the >= 800 used by the framing code.
        if (correctForInside && objectPosition.y > 800.0f)
        {
            objectPosition.y -= 1000.0f;
        }

        return this.IsObjectInCamera(objectPosition);
    }

    /// <summary>
    /// Tests against the camera child's position, not this transform's. The box is centred on the
    /// object's own z with depth 1, so only x and y decide the result; edges count as inside.
    /// </summary>
    public bool IsObjectInCamera(Vector3 objectToTest)
    {
        Vector3 camPosition = new Vector3(this._camera.transform.position.x, this._camera.transform.position.y, objectToTest.z);
        Bounds cameraWorldBounds = new Bounds(camPosition, new Vector3(this._camera.ScreenExtents.width, this._camera.ScreenExtents.height, 1.0f));

        return cameraWorldBounds.Contains(objectToTest);
    }

    /// <summary>
    /// Duplicate registrations are ignored, so a single Remove fully unregisters a clamp.
    /// </summary>
    public void AddCameraClamp(CameraClamp cameraClamp)
    {
        if (!_activeCameraClamps.Contains(cameraClamp))
        {
            _activeCameraClamps.Add(cameraClamp);
        }
    }

    public void RemoveCameraClamp(CameraClamp cameraClamp)
    {
        if (_activeCameraClamps.Contains(cameraClamp))
        {
            _activeCameraClamps.Remove(cameraClamp);
        }
    }

    public void AddCameraRestriction(CameraRestriction restriction)
    {
        if (!_activeCameraRestrictions.Contains(restriction))
        {
            _activeCameraRestrictions.Add(restriction);
        }
    }

    public void RemoveCameraRestriction(CameraRestriction restriction)
    {
        _activeCameraRestrictions.Remove(restriction);
    }

    #region Decaying CameraBounds
    /// <summary>
    /// Captures the removed bound's world rectangle at the moment of removal, trimmed to the
    /// current view. The fade therefore starts from what was visible, and z collapses to 0 through
    /// the Vector2 conversion.
    /// </summary>
    private void AddDecayingCameraBound(CameraBounds cameraBound)
    {
        Rect cameraRect = _camera.ScreenExtents;
        cameraRect.center = this.transform.position;

        DecayingCameraBound decayingCamBound = new DecayingCameraBound();
        decayingCamBound.cameraBoundsGo = cameraBound.gameObject;
        decayingCamBound.decayTime = cameraBound._boundDecayTime;
        decayingCamBound.initialPosition = cameraBound.transform.TransformPoint(cameraBound._cameraBounds.center);
        if (decayingCamBound.initialPosition.y >= 800.0f)
        {
            decayingCamBound.initialPosition.y -= 1000.0f;
        }
        decayingCamBound.initialExtent = Vector3.Scale(cameraBound._cameraBounds.extents, cameraBound.transform.lossyScale);
        decayingCamBound.bounds = new Bounds(decayingCamBound.initialPosition, decayingCamBound.initialExtent * 2.0f);
        decayingCamBound.bounds.max = Vector2.Min(decayingCamBound.bounds.max, cameraRect.max);
        decayingCamBound.bounds.min = Vector2.Max(decayingCamBound.bounds.min, cameraRect.min);
        // Re-reads centre and extent after trimming so the fade in UpdateCamera starts from the
        // trimmed rectangle.
        decayingCamBound.initialPosition = decayingCamBound.bounds.center;
        decayingCamBound.initialExtent = decayingCamBound.bounds.extents;

        decayingCamBound.cameraSpeedModifier = cameraBound._cameraSpeedModifier;
        decayingCamBound.speedPriority = cameraBound._speedPriority;
        // Out-speed settings apply only to advanced bounds; -1 means none is set.
        decayingCamBound.outCameraSpeedModifier = (cameraBound._advancedOptions ? cameraBound._outCameraSpeedModifier : -1.0f);
        decayingCamBound.outSpeedAdjustTime = (cameraBound._advancedOptions ? cameraBound._outSpeedAdjustTime : -1.0f);

        // A bound can skip widening the framing only if it also ignores clamps.
        decayingCamBound.onlyAffectClampAndSpeed = cameraBound._ignoreClamps && cameraBound._decayOnlyAffectClampAndSpeed;

        _decayingBounds.Add(decayingCamBound);

        // Registering it as a clamp widens the allowed area by its shrinking rectangle until it
        // expires.
        if (cameraBound._ignoreClamps)
        {
            AddCameraClamp(decayingCamBound);
        }
    }

    /// <summary>
    /// Clamp whose rectangle is the current faded bounds, valid only until its timer passes
    /// decayTime.
    /// </summary>
    public class DecayingCameraBound : CameraClamp
    {
        public Bounds bounds;
        public float decayTime;
        public float decayTimer;

        public float cameraSpeedModifier;
        public float outCameraSpeedModifier;
        public float outSpeedAdjustTime;
        public int speedPriority;

        public GameObject cameraBoundsGo;

        public bool onlyAffectClampAndSpeed;

        public Vector3 initialPosition;
        public Vector3 initialExtent;

        public Vector2 topRightCameraClamp
        {
            get
            {
                return bounds.max;
            }
        }

        public Vector2 bottomLeftCameraClamp
        {
            get
            {
                return bounds.min;
            }
        }

        public bool isValid
        {
            get
            {
                return decayTimer <= decayTime;
            }
        }
    };
    #endregion

    #region Max Zoom Change
    /// <summary>
    /// GetCurrentMaxZoom returns the largest registered entry, so overlapping requests keep the
    /// widest allowed maximum.
    /// </summary>
    public void AddMaxZoomChange(ChangeMaxZoom maxZoom)
    {
        _maxZoomChanges.Add(maxZoom);
    }

    public void RemoveMaxZoomChange(ChangeMaxZoom maxZoom)
    {
        _maxZoomChanges.Remove(maxZoom);
    }
    #endregion

    #region Min Zoom Change
    /// <summary>
    /// GetCurrentMinZoom returns the smallest registered entry.
    /// </summary>
    public void AddMinZoomChange(ChangeMinZoom minZoom)
    {
        _minZoomChanges.Add(minZoom);
    }

    public void RemoveMinZoomChange(ChangeMinZoom minZoom)
    {
        _minZoomChanges.Remove(minZoom);
    }
    #endregion

    #region Character Bias Change
    public void AddCharacterBiasChange(float characterBias)
    {
        _characterBiasChanges.Add(characterBias);
    }

    /// <summary>
    /// Removes one entry equal to the given float, so pass exactly the value that was added.
    /// </summary>
    public void RemoveCharacterBiasChange(float characterBias)
    {
        _characterBiasChanges.Remove(characterBias);
    }
    #endregion

    #region Character Edge Change
    public void AddCharacterEdgeChange(float characterEdge)
    {
        _characterEdgeChanges.Add(characterEdge);
    }

    /// <summary>
    /// Only the largest remaining edge value is read by characterEdgeRatio.
    /// </summary>
    public void RemoveCharacterEdgeChange(float characterEdge)
    {
        _characterEdgeChanges.Remove(characterEdge);
    }
    #endregion

    #region MaxAndMinZoomGetters
    public float GetCurrentMaxZoom()
    {
        if (this._maxZoomChanges.Count > 0)
        {
            return (float)this._maxZoomChanges.Max();
        }
        else
        {
            return this._maxZoom;
        }
    }

    public float GetCurrentMinZoom()
    {
        if (this._minZoomChanges.Count > 0)
        {
            return (float)this._minZoomChanges.Min();
        }
        else
        {
            return this._minZoom;
        }
    }
    #endregion

    #region SpeedModifierForce
    /// <summary>
    /// The most recently added value is used each frame; removing one drops its first equal entry,
    /// after which the new last entry or normal selection applies.
    /// </summary>
    public void AddForceSpeedModifier(float speedModifier)
    {
        this._forceSpeedModifiers.Add(speedModifier);
    }

    public void RemoveForceSpeedModifier(float speedModifier)
    {
        this._forceSpeedModifiers.Remove(speedModifier);
    }
    #endregion
}
