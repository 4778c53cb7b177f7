/*
 * Drives one snail of the minigame. After the spawner sets a start and end point it flies in an
 * arc, then wanders between random surface points, or flees while special, until a Player or Cat
 * picks it up. While carried it trails the carrier, and when the spawner starts GoHomeAnimation it
 * flies to the pot, reports the catch and is destroyed three seconds later. Speed changes go
 * through SetSnailSpeed, and Update chooses the animation from the last behaviour and whether the
 * snail is free.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SnailCollectible : MonoBehaviour
{
    public PlayerLadderBehaviour _ladderBehaviour;
    public PlayerMoveBehaviour _moveBehaviour;
    public SnailType _snailType;

    private WorldAgendaTarget _target;
    private Character _character;
    /// <summary>
    /// Leftward offset of the intro arc's control point from the midpoint of start and end.
    /// </summary>
    public float _curveWidth = 0.1f;
    /// <summary>
    /// Distance at which the wander target is moved to a new random point.
    /// </summary>
    private float _minDistance = 3f;
    private float _explosionSpeed = 15f;
    private float _speed = 1f;
    private bool _snailIntroExplosion;
    /// <summary>
    /// Starts true so the spawner's WaitUntil blocks until the intro flight has run.
    /// </summary>
    private bool _isMovingAfterExplosion = true;
    private float _specialSnailSpeed = 3f;
    private FleeAIController _controller;

    private List<Vector2> _targetPositions;
    private List<Vector2> _pointsOnSurface;
    /// <summary>
    /// Intro flight progress in seconds; it is never reset, so the intro plays once per instance.
    /// </summary>
    private float _count = 0;
    private SnailType _savedSnailType;
    private float _savedLocalScale;
    private Color _savedColor;
    private Vector2 _curvePoint;
    private Vector2 _startPoint;
    private Vector2 _endPoint;

    public bool SnailIntroExplosion { get => _snailIntroExplosion; set => _snailIntroExplosion = value; }
    public bool IsMovingAfterExplosion { get => _isMovingAfterExplosion; set => _isMovingAfterExplosion = value; }
    public Vector2 EndPoint { get => _endPoint; set => _endPoint = value; }
    public Vector2 StartPoint { get => _startPoint; set => _startPoint = value; }
    public float SpecialSnailSpeed { get => _specialSnailSpeed; set => _specialSnailSpeed = value; }

    /// <summary>
    /// Caches components, turns fleeing off and saves the initial type, scale and sprite colour
    /// before starting the movement loop.
    /// </summary>
    public void OnEnable()
    {
        _behaviourManager = GetComponentInChildren<BehaviourManager>();
        _character = GetComponent<Character>();
        _controller = GetComponentInChildren<FleeAIController>();
        _controller.DoFleeBehaviour = false;

        _pointsOnSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface(true, false);
        _targetPositions = new List<Vector2>(_pointsOnSurface);
        SetSnailSpeed(_speed);

        _savedSnailType = _snailType;
        _savedLocalScale = transform.localScale.x;
        _savedColor = gameObject.GetComponentInChildren<tk2dSprite>().color;
        StartCoroutine(MoveSnail());
    }

    IEnumerator MoveSnail()
    {
        while (true)
        {
            if (_snailIntroExplosion)
            {
                // Quadratic Bezier control point: start (0,0), end (10,4) and width 0.1 give
                // (4.9,2).
                _curvePoint = _startPoint + ((_endPoint - _startPoint) / 2) + (Vector2.left * _curveWidth);

                if (_count < 1f)
                {
                    _isMovingAfterExplosion = true;
                    // Adds raw seconds, so the flight takes about one second;
                    // _startScatterLerpCurve only shapes the final blend between the two lerps.
                    _count += Time.deltaTime;

                    Vector3 point1 = Vector3.Lerp(_startPoint, _curvePoint, _count);
                    Vector3 point2 = Vector3.Lerp(_curvePoint, _endPoint, _count);

                    transform.position = Vector3.Lerp(point1, point2, _startScatterLerpCurve.Evaluate(_count));
                }
                else
                {
                    _isMovingAfterExplosion = false;
                }

            }
            else if (_character._agenda.activeEntry != null && _controller.DoFleeBehaviour == false)
            {
                _target = _character._agenda.activeEntry.activeTarget;

                // When the snail is within _minDistance of its target or the pathfinder has no
                // path, the target is moved to a random surface point so the snail keeps roaming.
                if (Vector2.Distance(_target.transform.position, transform.position) < _minDistance ||
                    _controller._components.pathfinder.currentPath == null)
                {
                    _target.transform.position = _targetPositions[Random.Range(0, _targetPositions.Count)];
                }

            }

            yield return null;
        }

    }

    /// <summary>
    /// Reads _specialSnailSpeed, so the spawner sets SpecialSnailSpeed first; flee mode also stops
    /// MoveSnail from moving the target.
    /// </summary>
    public void TransformToSpecialSnail()
    {
        _controller.DoFleeBehaviour = true;
        SetSnailSpeed(_specialSnailSpeed);
        _specialParticles.Play();
    }

    /// <summary>
    /// Restores the speed saved by SetSnailSpeed with saveSpeed true and sets the type back to
    /// NORMAL.
    /// </summary>
    public void TransformBackToNormalSnail()
    {
        _controller.DoFleeBehaviour = false;
        SetSnailSpeed(_speed);
        _snailType = SnailType.NORMAL;
        _specialParticles.Stop();
    }

    /// <summary>
    /// Writes the same value into climb, ladder animation, slide and move speeds; only the
    /// spawner's call with saveSpeed true changes the speed restored later.
    /// </summary>
    public void SetSnailSpeed(float speed, bool saveSpeed = false)
    {
        _ladderBehaviour._climbSpeed.defaultValue = speed;
        _ladderBehaviour._animationAdjustSpeed.defaultValue = speed;
        _ladderBehaviour._slideSpeed.defaultValue = speed;

        _moveBehaviour._speed.defaultValue = speed;

        if (saveSpeed)
        {
            _speed = speed;
        }
    }

    /// <summary>
    /// Pickup needs an initialized, uncarried, still collectible snail and a Player or Cat that is
    /// not already carrying something.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (_initialized)
        {
            var character = collision.transform.GetComponentInParent<Character>();

            if (character != null)
            {
                if (character.gameObject.tag == "Player" || character.gameObject.tag == "Cat")
                {
                    if (_attachedTo == null && _collectible)
                    {
                        EverlightStats everlight = character.GetComponent<EverlightStats>();

                        if (everlight._carriedObject == null)
                        {
                            everlight._carriedObject = transform;

                            _attachedTo = character.gameObject;

                            // AI, behaviours and physics are switched off and the body made
                            // kinematic so Update can pull it after the carrier without the
                            // simulation moving it.
                            _controller.enabled = false;
                            _behaviourManager.enabled = false;
                            GetComponentInChildren<PhysicsManager>().enabled = false;

                            Rigidbody2D rb = GetComponent<Rigidbody2D>();
                            rb.isKinematic = true;
                            rb.velocity = Vector2.zero;
                        }
                    }
                }
            }
        }
    }

    public GameObject _attachedTo;
    public Vector3 _attachOffset;
    public ParticleSystem _collectParticles;

    public SnailsSpawner _parentSpawner;
    public float _collectAnimationSpeed;
    public bool _collectible = true;

    internal bool _initialized = false;

    public IEnumerator GoHomeAnimation(Transform homeTransform)
    {
        // Cleared first so the snail cannot be picked up again and Update shows the float
        // animation during the flight.
        _collectible = false;
        float t = 0;
        Vector3 startPos = transform.position;

        // The loop stops at the first t of 1 or more, so the last placed position is just short of
        // the pot; at speed 2 and 60 fps that takes about 30 frames.
        while (t < 1)
        {
            transform.position = Vector3.Lerp(startPos, homeTransform.position, t);

            t += Time.deltaTime * _collectAnimationSpeed;

            yield return null;
        }

        _parentSpawner._collectParticles.Play();
        _parentSpawner.SnailPutBackInPot(_snailType);
        // A clear colour hides the snail while it stays alive for three more seconds before
        // DelayDestroy removes it.
        GetComponentInChildren<tk2dSprite>().color = Color.clear;
        _specialParticles.Stop();
        StartCoroutine(DelayDestroy(3f));
    }

    private IEnumerator DelayDestroy(float time)
    {
        float t = 0;
        while (t < time)
        {
            t += Time.deltaTime;
            yield return null;
        }

        Destroy(gameObject);
    }

    public ParticleSystem _specialParticles;
    internal float _timeWentSpecial;
    internal float _timeStaySpecial;
    private BehaviourManager _behaviourManager;
    public string _idleAnim;
    public string _runAnim;
    public string _specialRunAnim;
    public string _ladderAnim;
    public string _floatAnim;


    public void Update()
    {
        if (_attachedTo != null)
        {
            // Moves 10% of the remaining gap each frame, so the snail trails the carrier smoothly.
            transform.position = Vector3.Lerp(transform.position, _attachedTo.transform.position + _attachOffset, 0.1f);
        }

        // The special timer only runs while the snail is free, so a carried special snail stays
        // special until it is delivered.
        if (_snailType == SnailType.SPECIAL && _attachedTo == null)
        {
            if (_timeStaySpecial > 0)
            {
                _timeStaySpecial -= Time.deltaTime;
                if (_timeStaySpecial <= 0f)
                {
                    TransformBackToNormalSnail();
                }
            }
        }


        // Free snails play run, special run, ladder or idle from the behaviour that ran last;
        // carried or homing snails float.
        if (_attachedTo == null && _collectible)
        {
            if (_behaviourManager._lastBehaviour is PlayerMoveBehaviour)
            {
                if (_snailType == SnailType.NORMAL)
                {
                    _behaviourManager._animator.Play(_runAnim);
                    _behaviourManager._animator.ClipFps = _runAnimSpeed;
                }
                else
                {
                    _behaviourManager._animator.Play(_specialRunAnim);
                }
            }
            else if (_behaviourManager._lastBehaviour is PlayerLadderBehaviour)
            {
                _behaviourManager._animator.Play(_ladderAnim);
            }
            else
            {
                _behaviourManager._animator.Play(_idleAnim);
            }
        }
        else
        {
            _behaviourManager._animator.Play(_floatAnim);
        }
    }

    public float _runAnimSpeed;

    public void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(_endPoint, 0.8f);

        if (_character._agenda.activeEntry != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(_character._agenda.activeEntry.activeTarget.transform.position, 0.8f);
        }
    }

    public AnimationCurve _startScatterLerpCurve;
}
