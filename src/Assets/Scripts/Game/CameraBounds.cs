/*
 * A camera area registered with the scene's CameraController while enabled, whose bounds can be
 * morphed. AddMorph sets a target size and a target center that follows an object, or stays frozen
 * at the object's position when static. LateUpdate moves _cameraBounds toward the target, either
 * by lerp from the starting bounds over morphTime or at a fixed speed when one is given.
 * RemoveMorph runs the same motion back to the bounds recorded in Awake and switches the morph off
 * once they are reached.
 */
using UnityEngine;

public class CameraBounds : MonoBehaviour
{
    public Bounds _cameraBounds = new Bounds(Vector3.zero, new Vector3(20f, 12f, 0f));
    public float _cameraSpeedModifier = 1f;
    public int _speedPriority;
    public float _boundDecayTime = -1f;
    public bool _ignoreClamps;
    public bool _decayOnlyAffectClampAndSpeed;
    public bool _advancedOptions;
    public float _inStartingSpeedModifier = -1f;
    public float _inSpeedAdjustTime = -1f;
    public float _outCameraSpeedModifier = -1f;
    public float _outSpeedAdjustTime = -1f;

    protected Bounds _initialCameraBounds;
    protected Transform _initialParent;

    private CameraController _cameraController;
    private ObjectTarget _morphCenter;
    private bool _morphStatic;
    private Vector3 _morphStaticPosition;
    private Vector2 _morphSize;
    private Bounds _morphFrom;
    private float _morphTime;
    private float _morphTimer;
    private float _morphPositionSpeed = -1f;
    private float _morphScaleSpeed = -1f;
    private bool _morphActive;
    private bool _morphRemoving;

    public Vector2 initialPosition
    {
        // The initial bounds center, turned into world space through this transform.
        get { return transform.TransformPoint(_initialCameraBounds.center); }
    }

    protected virtual void Awake()
    {
        // The base a morph starts from and returns to; its center is local to this transform.
        _initialCameraBounds = _cameraBounds;
        _initialParent = transform.parent;
    }

    protected virtual void OnEnable()
    {
        // Looks up the controller on every enable; with no controller in the scene, nothing is
        // registered.
        _cameraController = FindObjectOfType<CameraController>();
        if (_cameraController != null)
        {
            _cameraController.AddFollowObject(this);
        }
    }

    protected virtual void OnDisable()
    {
        if (_cameraController != null)
        {
            _cameraController.RemoveFollowObject(this);
        }
    }

    public virtual void Update()
    {
    }

    public virtual void LateUpdate()
    {
        if (!_morphActive)
        {
            return;
        }
        Vector3 center = _initialCameraBounds.center;
        Vector3 size = _initialCameraBounds.size;
        if (!_morphRemoving)
        {
            // Target center in world space: the frozen static position, else the followed object's
            // current position, else the unchanged initial center.
            Vector3 world = _morphStatic ? _morphStaticPosition : _morphCenter != null ? _morphCenter.transform.position : transform.TransformPoint(center);
            center = transform.InverseTransformPoint(world);
            // Keeps the initial depth, so only x and y of the target move the bounds.
            center.z = _initialCameraBounds.center.z;
            size = new Vector3(_morphSize.x, _morphSize.y, size.z);
        }
        _morphTimer += Time.deltaTime;
        // A morphTime of zero or less jumps straight to the target; for example, morphTime 2 after
        // 0.5 s gives t 0.25.
        float t = _morphTime > 0f ? Mathf.Clamp01(_morphTimer / _morphTime) : 1f;
        // A positive speed moves from the current bounds by at most speed times deltaTime per
        // frame and ignores t; otherwise the lerp runs from the bounds captured in StartMorph.
        Vector3 newCenter = _morphPositionSpeed > 0f ? Vector3.MoveTowards(_cameraBounds.center, center, _morphPositionSpeed * Time.deltaTime) : Vector3.Lerp(_morphFrom.center, center, t);
        Vector3 newSize = _morphScaleSpeed > 0f ? Vector3.MoveTowards(_cameraBounds.size, size, _morphScaleSpeed * Time.deltaTime) : Vector3.Lerp(_morphFrom.size, size, t);
        _cameraBounds = new Bounds(newCenter, newSize);
        // Exact equality holds only once the lerp reaches t 1 or MoveTowards arrives, and only a
        // removal ends here; an added morph stays active at its target.
        if (_morphRemoving && newCenter == center && newSize == size)
        {
            _morphActive = false;
            _morphRemoving = false;
        }
    }

    public virtual void AddMorph(ObjectTarget boundCenter, bool isStaticMorph, Vector2 extent, float morphTime, float morphPositionSpeed = -1f, float morphScaleSpeed = -1)
    {
        _morphCenter = boundCenter;
        // A static morph needs a center object; with none, the morph targets the initial center.
        _morphStatic = isStaticMorph && boundCenter != null;
        _morphStaticPosition = boundCenter != null ? boundCenter.transform.position : Vector3.zero;
        _morphSize = extent;
        StartMorph(morphTime, morphPositionSpeed, morphScaleSpeed, false);
    }

    public void RemoveMorph(float morphTime, float morphPositionSpeed = -1f, float morphScaleSpeed = -1f)
    {
        // Without an active morph there is nothing to undo, so the call does nothing.
        if (_morphActive)
        {
            StartMorph(morphTime, morphPositionSpeed, morphScaleSpeed, true);
        }
    }

    public virtual bool HasActiveMorph()
    {
        return _morphActive && !_morphRemoving;
    }

    protected void CopyMorph(CameraBounds other, float morphTime)
    {
        _morphCenter = other._morphCenter;
        _morphStatic = other._morphStatic;
        _morphStaticPosition = other._morphStaticPosition;
        _morphSize = other._morphSize;
        StartMorph(morphTime, -1f, -1f, false);
    }

    private void StartMorph(float morphTime, float positionSpeed, float scaleSpeed, bool removing)
    {
        // Each start captures the current bounds, so a morph begun mid-way continues from where
        // the bounds are, not from the initial ones.
        _morphFrom = _cameraBounds;
        _morphTime = morphTime;
        _morphTimer = 0f;
        _morphPositionSpeed = positionSpeed;
        _morphScaleSpeed = scaleSpeed;
        _morphActive = true;
        _morphRemoving = removing;
    }
}
