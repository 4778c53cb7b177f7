/*
 * Moves a collectible or hazard through the level with its Rigidbody2D and destroys it once it
 * leaves a rectangular world-space region. FixedUpdate picks one movement mode by priority: a
 * curved detour around whatever the raycast filter finds ahead, a rotation curve replayed
 * continuously, a rotation curve played once when the player or cat comes near, or plain straight
 * flight along transform.right. On a trigger contact with the player, a good object grants a
 * reward through CollectibleRewardSpawner and reports progress to its MovingObjectSpawner, while a
 * bad object knocks the character back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MovingObjectCollectible : MonoBehaviour
{
    [System.Serializable]
    public struct Curved
    {
        [Tooltip("Width of curve (0 = no curve)")]
        public float curveWidth;

        [Tooltip("Distance between start point and end point of curve")]
        public float curveLength;

        [Tooltip("Distance between Stella and start of curve")]
        public float distanceBetweenStellaAndStartOfCurve;

        [Tooltip("If distance between object and Stella is inferior to this distance, changes in Stella's position no longer affect movement of object")]
        public float distanceNotDetectStellaAnymore;

        [Tooltip("Filter to detect stella")]
        public ContactFilter2D filter;
    }

    //COMPONENT PARAMS

    public bool _curvedMovement;
    /// <summary>
    /// Only read when _curvedMovement is set.
    /// </summary>
    public Curved _curved;
    public CollectibleRewardSpawner _rewardSpawner;

    [System.Serializable]
    public struct ObjectDestroyBounds
    {
        public float leftBound;
        public float rightBound;
        public float topBound;
        public float bottomBound;
    }

    /// <summary>
    /// World-space limits; crossing any of them destroys the object in FixedUpdate.
    /// </summary>
    public ObjectDestroyBounds _objectDestroyBounds;

    public bool _isBadObject;

    //NON COMPONENT PARAMS

    private RaycastHit2D[] _hit = new RaycastHit2D[1];

    private MovingObjectSpawner _movingObjectSpawner;
    private Vector2 _startPoint;
    private Vector2 _curvePoint;
    private Vector2 _endPoint;
    /// <summary>
    /// Progress along the curve from 0 to 1; it advances only after the object has reached
    /// _startPoint.
    /// </summary>
    private float _count;

    private bool _objectPastEndOfCurve;
    private bool _objectPastStartOfCurve;

    public Vector2 Direction
    {
        get { return _direction; }
        set { _direction = value; }
    }

    /// <summary>
    /// Raycast direction used by curved movement; the object's actual heading is transform.right.
    /// </summary>
    private Vector2 _direction;
    private Vector3 _initialScale;
    private Vector3 _initialRotation;
    private Vector3 _initialRotationEuler;
    private Rigidbody2D _rb;
    private bool _collected;
    private Vector2 _previousPos;
    /// <summary>
    /// Every velocity is transform.right * _speed * 10, so a _speed of 1 moves 10 units per second.
    /// </summary>
    private float _baseSpeed = 10f;

    public float _speed;

    public UnityEvent _onCollect;
    public AnimationCurve _zTurnOverTime;
    private float _lifetime;
    public float _dragFactor;
    public bool _LoopingRotationCurveMovement;

    private bool _changedAngle;
    public bool _playRotationCurveWhenNearPlayer;
    private float _playTime;
    public float _curveTimePeriod;
    public float _curveMultiplier;
    public float _avoidPlayerDistance;
    public UnityEvent _onSpawn;
    public UnityEvent _onDestroyObject;

    /// <summary>
    /// Must be assigned before a good object is collected, because Collect reads this spawner's
    /// progress settings.
    /// </summary>
    public MovingObjectSpawner MovingObjectSpawner
    {
        get { return _movingObjectSpawner; }
        set { _movingObjectSpawner = value; }
    }

    // Start is called before the first frame update
    public void Start()
    {
        _rb = GetComponent<Rigidbody2D>();
        _initialScale = transform.localScale;
        _initialRotation = this.transform.right;
        // This is the base that both rotation-curve modes add their z offset to.
        _initialRotationEuler = this.transform.eulerAngles;

        _onSpawn.Invoke();
    }

    // Have to use fixed update for physics (rigidbody velocity)
    private void FixedUpdate()
    {
        _lifetime += Time.fixedDeltaTime;

        if (_curvedMovement)
        {
            int possiblePointCount = Physics2D.Raycast(transform.position, Direction, _curved.filter, _hit);
            Debug.DrawRay(transform.position, Direction * 30f, Color.red);

            // While the object is farther than distanceNotDetectStellaAnymore from the current
            // start point, the curve is rebuilt every step from the latest hit, so it tracks the
            // target; once closer, the curve stays fixed.
            if (possiblePointCount != 0 && (Vector2.Distance(transform.position, _startPoint) > _curved.distanceNotDetectStellaAnymore))
            {
                // The start point sits two thirds of distanceBetweenStellaAndStartOfCurve before
                // the hit. A hit at (10, 0) with Direction (1, 0) and distance 6 gives (6, 0); a
                // curveLength of 8 then puts the end at (14, 0).
                _startPoint = _hit[0].point - Direction * _curved.distanceBetweenStellaAndStartOfCurve * 2f / 3f;
                _endPoint = _startPoint + Direction * _curved.curveLength;

                if (Direction.x != 0f)
                {
                    // Horizontal paths bulge upward; in the example, curveWidth 3 puts the control
                    // point at (10, 3).
                    _curvePoint = _startPoint + (_endPoint - _startPoint) / 2 + Vector2.up * _curved.curveWidth;
                }
                else if (Direction.y != 0f)
                {
                    Vector2 curveDirectionX;

                    // Vertical paths bulge to a random side, re-rolled on every step that rebuilds
                    // the curve.
                    if (UnityEngine.Random.value >= 0.5)
                    {
                        curveDirectionX = Vector2.right;
                    }
                    else
                    {
                        curveDirectionX = Vector2.left;
                    }

                    _curvePoint = _startPoint + (_endPoint - _startPoint) / 2 + curveDirectionX * _curved.curveWidth;
                }
            }

            // Getting within one unit of the start point begins the curve; until then the object
            // flies straight.
            if (Vector2.Distance(transform.position, _startPoint) < 1f)
            {
                _objectPastStartOfCurve = true;
            }
            else
            {
                _rb.velocity = transform.right * _speed * _baseSpeed;
            }

            if (_objectPastStartOfCurve && !_objectPastEndOfCurve && _count < 1f)
            {
                // Inside FixedUpdate, Time.deltaTime equals the fixed step, so at _speed 5 the
                // curve takes about one second.
                _count += 1 * Time.deltaTime * (_speed / 5);
                Vector3 A = Vector3.Lerp(_startPoint, _curvePoint, _count);          //blends the transform between the points as percentage "x"
                Vector3 B = Vector3.Lerp(_curvePoint, _endPoint, _count);
                Vector3 transformBetweenAandB = Vector3.Lerp(A, B, _count);              //blends the transform between the positions calculated above for A and B, blended by "x"

                // Faces along the step just taken, so straight flight afterwards continues on the
                // curve's exit heading.
                transform.right = (transformBetweenAandB - transform.position).normalized;
                transform.position = transformBetweenAandB;
            }


            // Vector3.Lerp clamps its factor, so once _count passes 1 the position lands exactly
            // on _endPoint and this equality holds.
            if ((Vector2)transform.position == _endPoint)
            {
                _objectPastEndOfCurve = true;
            }


            if (_objectPastEndOfCurve)
            {
                // After the curve, straight flight resumes along the last facing.
                _rb.velocity = transform.right * _speed * _baseSpeed;
            }
        }
        else if (_LoopingRotationCurveMovement)
        {
            // Curve time grows with lifetime and speed: period 2 and speed 1 sample 0.5 after one
            // second. Past the last key, the curve's own wrap mode decides the value.
            float t = _lifetime / _curveTimePeriod * _speed; //map lifetime to curve time
            transform.rotation = Quaternion.Euler(_initialRotationEuler.x, _initialRotationEuler.y, _initialRotationEuler.z + _zTurnOverTime.Evaluate(t) * _curveMultiplier);
            _rb.velocity = transform.right * _speed * _baseSpeed;
        }
        else if (_playRotationCurveWhenNearPlayer)
        {
            // Distance to whichever of the player and the cat is nearer.
            float closestPlayerDistance = Mathf.Min(Vector2.Distance(GameUtil.PlayerObject.transform.position, this.transform.position), Vector2.Distance(GameUtil.CatObject.transform.position, transform.position));

            // Latches: once triggered, the curve keeps playing even if the character moves away.
            if (!_changedAngle && closestPlayerDistance < _avoidPlayerDistance)
            {
                _changedAngle = true;
            }

            if (_changedAngle)
            {
                // Clamped at 1, so the rotation ends up held at the curve's final value.
                _playTime = Mathf.Min(_playTime + Time.fixedDeltaTime / _curveTimePeriod * _speed, 1);
                transform.rotation = Quaternion.Euler(_initialRotationEuler.x, _initialRotationEuler.y, _initialRotationEuler.z + _zTurnOverTime.Evaluate(_playTime) * _curveMultiplier);
            }

            _rb.velocity = transform.right * _speed * _baseSpeed;
        }
        else
        {
            _rb.velocity = transform.right * _speed * _baseSpeed;
        }

        if (transform.position.x > _objectDestroyBounds.rightBound ||
            transform.position.x < _objectDestroyBounds.leftBound ||
            transform.position.y > _objectDestroyBounds.topBound ||
            transform.position.y < _objectDestroyBounds.bottomBound)
        {
            Destroy(this.gameObject);
        }

        // Debug ray of the last step's displacement, drawn for three seconds.
        Vector2 direction = new Vector2(transform.position.x, transform.position.y) - _previousPos;
        _previousPos = transform.position;
        Debug.DrawRay(transform.position, direction, Color.green, 3f);
        _previousPos = transform.position;
    }

    public void DoBadReaction(Character character)
    {
        // Pushes the character straight down along (0, -1); the other numbers are passed unchanged
        // to ApplyKnockback.
        character._knockbackBehaviour.ApplyKnockback(5f, 0.5f, new Vector2(0f, -1f), 1f);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!_collected)
        {
            // Searching from the collider's root lets a hit on any child collider of a character
            // still find its Character.
            Character touchingCharacter = collision.transform.root.GetComponentInChildren<Character>();

            // && binds tighter than ||, so the contact counts if a Player-tagged Character was
            // found, or if the collider is on the PLAYER_COLLECT layer even with no Character.
            if (touchingCharacter != null && touchingCharacter.gameObject.tag == "Player" || collision.gameObject.layer == (int)LayerType.PLAYER_COLLECT)
            {
                // Set before branching, so each object reacts to at most one contact, good or bad.
                _collected = true;

                if (!_isBadObject)
                {
                    Collect(collision.transform);
                }
                else if (touchingCharacter != null)
                {
                    // A bad object touched only through a PLAYER_COLLECT collider with no
                    // Character is marked collected with no reaction.
                    DoBadReaction(touchingCharacter);
                }
            }
        }
    }

    public void Collect(Transform playerPos)
    {
        // Progress is counted only when the spawner has counting on and a counter assigned.
        if (_movingObjectSpawner._countProgress && _movingObjectSpawner._progressCounter != null)
        {
            _movingObjectSpawner._progressCounter.ItemCollected();
        }

        _rewardSpawner.SpawnReward(playerPos);
        _onCollect.Invoke();
    }

    public void StopMovement()
    {
        // Zeroing _speed also keeps every later FixedUpdate velocity at zero, since each
        // assignment multiplies by it.
        _speed = 0;
        _rb.velocity = Vector2.zero;
    }

    public IEnumerator DestroyAfterSecondsRoutine(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Destroy(this.gameObject);
    }

    public void DestroyAfterSeconds(float seconds)
    {
        // Destruction is deferred through a coroutine, which stops if the object is disabled
        // first.
        StartCoroutine(DestroyAfterSecondsRoutine(seconds));
    }

    private void OnDestroy()
    {
        // Fires on every destruction path: leaving the bounds, timed destruction or an outside
        // call.
        _onDestroyObject.Invoke();
    }

    /// <summary>
    /// Editor markers for the current curve's start, control and end points.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(_startPoint, 1);

        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(_curvePoint, 1);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(_endPoint, 1);
    }
}
