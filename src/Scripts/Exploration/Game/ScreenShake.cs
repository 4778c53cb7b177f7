/*
 * Produces a 2D camera displacement that bounces between zero and a random point every interval.
 * Its strength fades linearly over the shake duration, follows an animation curve, or is scaled
 * down by distance to a target. Enabling starts shaking and registers with the global screenshake
 * manager, which reads screenshakeDisplacement each frame; disabling, or the timed StopShaking,
 * unregisters it. ChangeTargetPos runs on an InvokeRepeating timer while shaking.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour {

    public float _Time = 1f;
    public float _intensity = 0.25f;
    public float _interval = 0.07f;
    public bool _startAtZeroIntensity = false;
    public bool _fadeWithDistance = false;
    public ObjectTarget _fadeTarget;
    public float _minRange = 0f;
    public float _maxRange;
    public enum DistanceType { XY, X, Y }
    public DistanceType _distanceType = DistanceType.XY;
    public bool _useAnimationCurve = false;
    [Tooltip("Set the curve length to ramp up duration in seconds and clamp its last value for a screenshake that continues beyond the curve<s duration.")]
    public AnimationCurve _animationCurve;

    /// <summary>
    /// Starts true, becomes false in Start, and OnApplicationQuit sets it back, so StopShaking
    /// leaves the exploration camera alone during shutdown and when disabled before Start has run.
    /// </summary>
    private bool _isQuitting = true;
    private int _playerId = -1;

    protected Vector3 _targetPos = new Vector3();
    protected float _shakeTime = 0f;
    private float _totalShakeTime = 0f;
    protected float _usedIntensity = 0f;
    protected bool _isShaking = false;
    private Vector2 _screenshakeDisplacement;

    public float GetIntensity() {
        if (!_fadeWithDistance) {
            return _intensity * SaveManager.GetInstance().GetSaveOptions.screenshakeIntensity;
        }

        var requester = (Vector2)_fadeTarget.GetClosestTarget(transform, float.MaxValue).transform.position;

        float distance = 0f;
        switch (_distanceType) {
            case DistanceType.X:
                distance = Mathf.Abs(requester.x - transform.position.x);
                break;
            case DistanceType.Y:
                distance = Mathf.Abs(requester.y - transform.position.y);
                break;
            case DistanceType.XY:
            default:
                distance = Vector2.Distance(requester, transform.position);
                break;
        }
        // InverseLerp from max to min gives 1 at or inside _minRange and 0 at or beyond _maxRange,
        // e.g. min 0, max 10, distance 5 gives half intensity; the player's screenshake option
        // scales both branches.
        return _intensity * Mathf.Clamp01(Mathf.InverseLerp(_maxRange, _minRange, distance)) * SaveManager.GetInstance().GetSaveOptions.screenshakeIntensity;
    }

    public Vector2 screenshakeDisplacement {
        get {
            if (!_isShaking) {
                return Vector2.zero;
            } else {
                return _screenshakeDisplacement;
            }
        }
    }

    public float time {
        get {
            return _Time;
        }
        set {
            _Time = value;
        }
    }

    public int PlayerIdForRumble {
        get {
            return _playerId;
        }
        set {
            _playerId = value;
        }
    }

    protected virtual void Start() {
        _isQuitting = false;
    }

    protected virtual void OnEnable() {
        StartShaking();
    }

    protected virtual void OnDisable() {
        StopShaking();
    }

    private void OnApplicationQuit() {
        _isQuitting = true;
    }

    protected virtual void Update() {

        if (_isShaking) {
            _shakeTime += Time.deltaTime;
            _totalShakeTime += Time.deltaTime;

            // Alpha falls from 1 to 0 over the first half of the interval and rises back to 1 by
            // its end, so the displacement goes from zero out to _targetPos and back; past the
            // interval it stays at zero.
            float lerpAlpha = Mathf.Abs(Mathf.Min((_shakeTime / _interval), 1f) - 0.5f) * 2f;
            _screenshakeDisplacement = (Vector2)Vector3.Lerp(_targetPos, Vector3.zero, lerpAlpha);

        }
    }

    protected virtual void ChangeTargetPos() {
        _shakeTime = 0f;
        // The new target uses the intensity from before the update below, so with
        // _startAtZeroIntensity the first bounce has no displacement.
        _targetPos = (Vector3)(Random.insideUnitCircle) * _usedIntensity;

        if (_useAnimationCurve) {
            _usedIntensity = _animationCurve.Evaluate(_totalShakeTime) * GetIntensity();
        } else if (_Time > 0) {
            // Linear decay: with _Time 1, _interval 0.07 and intensity 0.25, each tick removes
            // 0.0175 and reaches about zero after roughly 14 ticks; a _Time of 0 or less keeps the
            // intensity fixed.
            _usedIntensity -= (_interval / _Time) * GetIntensity();
        }
    }

    protected virtual void StartShaking() {
        _totalShakeTime = 0f;
        if (_startAtZeroIntensity) {
            _usedIntensity = 0f;
        } else {
            _usedIntensity = GetIntensity();
        }

        if (!_isShaking) {
            GameUtil.ScreenshakeManager.AddScreenshake(this, _playerId);
            _isShaking = true;
            ChangeTargetPos();
            InvokeRepeating("ChangeTargetPos", _interval, _interval);
        } else {
            // When already shaking, only the pending stop is cancelled, so the duration restarts
            // without registering a second time.
            CancelInvoke("StopShaking");
        }
        if (_Time > 0) {
            // A _Time of 0 or less schedules no stop, so the shake lasts until disabled.
            Invoke("StopShaking", _Time);
        }
    }

    protected void StopShaking() {
        GameUtil.ScreenshakeManager.RemoveScreenshake(this, _playerId);
        _isShaking = false;

        CancelInvoke("ChangeTargetPos");
        // Cancels both timers so a stopped shake neither resumes nor stops twice.
        CancelInvoke("StopShaking");

        if (!_isQuitting && GameUtil.ExplorationCamera) {
            GameUtil.ExplorationCamera.transform.localPosition = Vector3.zero;
        }
    }

    public void ChangeUsedIntensity(float intensity) {
        _usedIntensity = intensity;
    }
}
