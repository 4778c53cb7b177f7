/*
 * Maps how far a guiding object has travelled along the straight line from a start transform to an
 * end transform onto either a scrubbed animation clip or a point on a Bezier spline. OnEnable
 * resolves the referenced transforms once, swapping each for its closest target when it carries an
 * ObjectTarget. Each Update projects the guide onto that line, optionally keeps the highest value
 * reached, clamps it to 0–1 and reshapes it with _curve. It then optionally eases toward that
 * value at _dampSpeed per second, and finally either sets the clip time or places _followingObject
 * on the spline.
 */
using UnityEngine;


public class SplineProgressZone : MonoBehaviour
{
    public Transform _startPosition;
    public Transform _endPosition;
    public Transform _guidingObject;

    /// <summary>
    /// When set, Update never lowers _currentPosition, so moving the guide back toward the start
    /// leaves progress at its highest point.
    /// </summary>
    public bool _doNotRegress;
    bool _isInitialized;

    public float _dampSpeed = 0.15f;

    public bool _useAnimation;
    public Animation _anim;
    public string _animName;

    public Transform _followingObject;
    public BezierCurve _spline;

    public AnimationCurve _curve = AnimationCurve.Linear(0, 0, 1, 1);
    // Used when something in the scene influences the progress in a _dampSpeed speed
    public bool _dampProgress;
    /// <summary>
    /// Raw projection of the guide onto the start–end line; it is not clamped where it is stored,
    /// so it can go below 0 or above 1 when the guide is outside the segment.
    /// </summary>
    public float _currentPosition;
    float _usedProgress;

    private void OnEnable()
    {
        // Resolution runs only on the first enable, because it overwrites the fields with the
        // chosen targets.
        if (_isInitialized == false)
        {
            ObjectTarget t = null;
            if (_followingObject != null)
            {
                t = _followingObject.GetComponent<ObjectTarget>();
                if (t != null)
                {
                    _followingObject = t.GetClosestTarget(transform, float.MaxValue).transform;
                }
            }

            t = _startPosition.GetComponent<ObjectTarget>();
            if (t != null)
            {
                _startPosition = t.GetClosestTarget(transform, float.MaxValue).transform;
            }

            t = _endPosition.GetComponent<ObjectTarget>();
            if (t != null)
            {
                _endPosition = t.GetClosestTarget(transform, float.MaxValue).transform;
            }

            t = _guidingObject.GetComponent<ObjectTarget>();
            if (t != null)
            {
                _guidingObject = t.GetClosestTarget(transform, float.MaxValue).transform;
            }

            _isInitialized = true;
        }

        // Damped progress restarts from 0 on every enable, so with _dampProgress the result eases
        // up again from the start.
        _usedProgress = 0;
    }

    void Update()
    {
        if (_doNotRegress == true)
        {
            float p = InverseLerp(_startPosition.position, _endPosition.position, _guidingObject.transform.position);
            if (p > _currentPosition)
                _currentPosition = p;
        }
        else
        {
            _currentPosition = InverseLerp(_startPosition.position, _endPosition.position, _guidingObject.transform.position);
        }

        // Example: with the default linear curve, a raw value of 1.3 clamps to 1 and evaluates to
        // 1.
        float currentPosCurve = _curve.Evaluate(Mathf.Clamp01(_currentPosition));

        // MoveTowards moves at most _dampSpeed * deltaTime per frame; at 0.15, going from 0 to 1
        // takes about 6.7 seconds.
        if (_dampProgress == true)
            _usedProgress = Mathf.MoveTowards(_usedProgress, currentPosCurve, _dampSpeed * Time.deltaTime);
        else
            _usedProgress = currentPosCurve;

        if (_useAnimation == true)
        {
            // The clip is started with speed 0 so that it does not advance on its own; its time is
            // then set by hand every frame.
            if (!_anim.IsPlaying(_animName))
            {
                _anim.Play(_animName);
                _anim[_animName].speed = 0;
            }

            _anim[_animName].time = _anim[_animName].length * _usedProgress;
        }
        else
        {
            _followingObject.position = _spline.GetPoint(_usedProgress, true);
        }
    }

    /// <summary>
    /// Returns a value of how far something is in a line (0 to 1)
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public float InverseLerp(Vector3 a, Vector3 b, Vector3 value)
    {
        // Example: a=(0,0,0), b=(10,0,0) and value=(4,3,0) give 40 / 100, so 0.4; the sideways
        // offset adds nothing.
        Vector3 AB = b - a;
        // We need to project the vector into the line to calculate how far past is the value we asked for
        Vector3 AV = value - a;
        return Vector3.Dot(AV, AB) / Vector3.Dot(AB, AB);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(_startPosition.position, _endPosition.position);

        if (Application.isPlaying && !_useAnimation)
        {
            // The gizmo shows the undamped, curved progress, so during damping it can lead the
            // actual follower position.
            float v = _curve.Evaluate(Mathf.Clamp01(_currentPosition));

            Gizmos.DrawSphere(_spline.GetPoint(v, true), 0.5f);
            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(_guidingObject.transform.position, 0.5f);
        }
    }
}
