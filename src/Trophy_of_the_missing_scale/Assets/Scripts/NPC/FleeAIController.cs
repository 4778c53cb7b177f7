/*
 * Drives a character that runs from the player or the cat. It does this by writing far
 * navigation-graph points into the flee target's position. Flee, a per-frame coroutine started in
 * OnEnable, chooses a destination when the threat is close. It drops candidates whose path
 * segments touch the COLLIDE_PLAYER_ONLY layer and holds the character within the boat's
 * constructible bounds. It also wanders between two ground points when the threat is far, or fades
 * out and teleports when teleporting is enabled. Turning DoFleeBehaviour off swaps in the
 * alternate pathfinder and restarts the loop through OnDisable and OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// This class is used to make something flee from the player/cat at a random position, which is calculated by A* pathfinder.
/// </summary>
public class FleeAIController : NPCController
{
    /// <summary>
    /// Flee writes every chosen destination into this transform's position. If it is left empty, it
    /// is taken from the character's active agenda entry.
    /// </summary>
    public WorldAgendaTarget _fleeTarget;
    /// <summary>
    /// Swapped in while DoFleeBehaviour is false. The pathfinder it replaces is kept in
    /// _savedPathfinder and restored when flee resumes.
    /// </summary>
    public BasePathfinder _nonFleeAStarPathfinder;
    [Tooltip("If True, the fleeing object will find a new path only if the player is on the same surface of the path he is. Otherwise, he calculates new path whenever the player is on any surface of the current path.")]
    public bool _newPathOnlyIfPlayerOnSameSurfaceOfPath;
    public bool _canTeleport;
    /// <summary>
    /// Seconds from the start of a teleport countdown to the jump. The same number is the
    /// per-second rate at which sprite alpha falls. With 2, alpha reaches 0 after 0.5 s, and the
    /// jump happens at 2 s.
    /// </summary>
    public float _timeToWaitBeforeTeleport;
    public bool _addRandomToTeleport;
    public bool _wanderAroundTargetWhenFarFromPlayer;


    /// <summary>
    /// Distance band, in world units, from the threat that a destination must fall strictly inside.
    /// GetRandomPointFromFurthestPoints widens it when nothing fits.
    /// </summary>
    public float _maxDistanceToTravelFromPlayer = 40f;
    public float _minDistanceToTravelFromPlayer = 20f;
    /// <summary>
    /// The threat counts as close when nearer than this many units. Being close gates destination
    /// picks and teleports.
    /// </summary>
    public int _minDistanceToCalculateNewPath = 18;
    /// <summary>
    /// Chance, rolled each frame while close with no path and no countdown, of starting a teleport
    /// countdown.
    /// </summary>
    public float _extraProbabilityToTeleport = 0.1f;
    /// <summary>
    /// The full candidate set comes from the global navigation graph. _targetPositions is a working
    /// copy that loses blocked or repeated points, and it is rebuilt from this list whenever the
    /// threat is far.
    /// </summary>
    private List<Vector2> _pointsOnSurface = new List<Vector2>();
    private List<Vector2> _targetPositions = new List<Vector2>();
    /// <summary>
    /// The last destination picked. Vector2.zero is also what both point pickers return when they
    /// find nothing.
    /// </summary>
    private Vector2 _tempDestination = Vector2.zero;
    private List<BasePathfinder.Waypoint> waypoints;
    private Vector2 _furthestPointFromPlayer;
    private Vector2 _direction;
    /// <summary>
    /// These are end-of-frame positions from the previous Flee pass. Movement of more than 0.1
    /// units against them counts as moving, and less than 0.1 counts as stuck.
    /// </summary>
    private Vector2 _previousPlayerPosition;
    private Vector2 _previousCatPlayerPosition;
    private Vector2 _previousFleeObjectPosition;
    /// <summary>
    /// A single slot is enough, because the casts only test whether anything was hit.
    /// </summary>
    private RaycastHit2D[] _hits = new RaycastHit2D[1];
    private ContactFilter2D _filter;

    private bool _doFleeBehaviour = true;

    /// <summary>
    /// Read on every Flee pass. Changing it triggers a pathfinder swap and a restart of the
    /// coroutine.
    /// </summary>
    public bool DoFleeBehaviour
    {
        get
        {
            return _doFleeBehaviour;
        }
        set
        {
            _doFleeBehaviour = value;
        }
    }
    private BasePathfinder _savedPathfinder;
    private GameObject _fleeingObject;
    private Character _character;
    private PlayerController _catController;
    private bool _calculateNewPath;
    private bool _isInPlayerRadius;
    private bool _justStarted;
    /// <summary>
    /// Time.time at which a teleport countdown began; 0 means no countdown is pending.
    /// </summary>
    private float _timePathWentNull;
    private bool _isRandomTeleport;
    private tk2dSprite[] _fleeingObjectSprites;
    private float _alphaValue;
    /// <summary>
    /// waypointAccuracy as configured, captured on enable. It is restored whenever wandering ends,
    /// because DoWander forces the value to 1.
    /// </summary>
    private float _wayPointAccuracy;

    private bool _isWandering;
    /// <summary>
    /// Ground points that DoWander builds and then alternates between. Only indexes 0 and 1 are
    /// used.
    /// </summary>
    private List<Vector3> _wanderPoints = new List<Vector3>();

    public bool IsWandering
    {
        get
        {
            return _isWandering;
        }
        set
        {
            _isWandering = value;
        }
    }

    public bool IsInPlayerRadius
    {
        get
        {
            return _isInPlayerRadius;
        }
        set
        {
            _isInPlayerRadius = value;
        }
    }

    /// <summary>
    /// Blocks any jump whose landing point is below the boat's constructible bottom. Other jumps
    /// must pass the controller's CanMakeJump, and any connection type listed in doNotUseTypes is
    /// rejected.
    /// </summary>
    protected class FleeSurfaceConnectionFilter : NPCController.NPCSurfaceConnectionFilter
    {
        public FleeSurfaceConnectionFilter(NPCController npcController)
            : base(npcController) { }

        public override bool Pass(NavigationGraph.SurfaceConnection connection)
        {
            bool result = true;
            if (connection.type == NavigationGraph.SurfaceConnection.Type.Jump)
            {
                if(connection.destinationPoint.y >= GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.y)
                    result &= controller.CanMakeJump(connection.sourcePoint, connection.destinationPoint);
                else
                    result = false;
            }
            if (controller._parameters.doNotUseTypes.Count > 0)
            {
                result &= !controller._parameters.doNotUseTypes.Contains(connection.type);
            }
            return result;
        }
    }

    /// <summary>
    /// Supplies the flee filter in place of the base controller's filter.
    /// </summary>
    public override IFilterer<NavigationGraph.SurfaceConnection> SurfaceConnectionFilter()
    {
        return new FleeSurfaceConnectionFilter(this);
    }

    /// <summary>
    /// The parent Character is the object that gets moved, clamped and faded, not this component's
    /// own object. The previous positions are seeded here so the first movement test has a
    /// baseline.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _character = gameObject.GetComponentInParent<Character>();
        _fleeingObject = _character.gameObject;
        _fleeingObjectSprites = _fleeingObject.GetComponentsInChildren<tk2dSprite>();
        _previousPlayerPosition = GameUtil.PlayerObject.transform.position;
        _previousCatPlayerPosition = GameUtil.CatObject.transform.position;
        _catController = GameUtil.CatObject.GetComponentInChildren<PlayerController>();
        
    }

    /// <summary>
    /// Runs on each enable and again on every pathfinder swap made by Flee. Each run captures the
    /// accuracy again, refreshes the candidates and starts a fresh Flee.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        _wayPointAccuracy = _parameters.waypointAccuracy;
        // Stores the current pathfinder unless it is the non-flee one. On the first enable, it is
        // stored whichever pathfinder it is.
        if (_savedPathfinder == null || _components.pathfinder != _nonFleeAStarPathfinder)
            _savedPathfinder = _components.pathfinder;
        _calculateNewPath = true;

        _pointsOnSurface = GameUtil.PathfinderManager.globalNavigationGraph.GetPointsOnEachSurface();
        _targetPositions = new List<Vector2>(_pointsOnSurface);
        _filter = new ContactFilter2D();
        // Path segments are tested only against the COLLIDE_PLAYER_ONLY layer.
        _filter.SetLayerMask(GameUtil.GetLayerMaskFromLayer((int)LayerType.COLLIDE_PLAYER_ONLY));

        if (!DoFleeBehaviour && _components.pathfinder != _nonFleeAStarPathfinder)
        {
            _components.pathfinder = _savedPathfinder;
        }
            

        _justStarted = true;
        // Flee ends itself with yield break right after calling OnDisable and OnEnable, so the new
        // loop takes over from the old one.
        StartCoroutine(Flee());



    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    IEnumerator Flee()
    {
        while (true)
        {
            // The agenda target is picked up lazily, so it can appear after enable.
            if(_fleeTarget == null && _character._agenda.activeEntry != null)
            {
                _fleeTarget = _character._agenda.activeEntry.activeTarget;
            }
            if (DoFleeBehaviour)
            {
                // Flee is on again, but the non-flee pathfinder is active. The code stops it,
                // restores the saved one and restarts.
                if (_nonFleeAStarPathfinder != null && _components.pathfinder == _nonFleeAStarPathfinder)
                {
                    _components.pathfinder.StopPathfinding();
                    _components.pathfinder = _savedPathfinder;
                    OnDisable();
                    OnEnable();
                    yield break;
                }



                // The condition reduces to "moved or just started". The first pass after enable
                // picks a destination even if the threat stood still, as long as a pick is flagged
                // and the threat is close.
                if (_calculateNewPath && IsCatOrPlayerClose() && (HasCatOrPlayerMoved() && !_justStarted || _justStarted))
                {
                    Vector2 previousTempDestination = _tempDestination;
                    GameObject closestEnemy = GetClosestEnemy();
                    // With the defaults, this is the farthest candidate strictly between 20 and 40
                    // units from the nearer threat. If the same point comes back, it is removed
                    // from the working list and a random in-band point is used instead.
                    _tempDestination = GetFurthestPointFromTarget(closestEnemy.transform.position, _targetPositions, _minDistanceToTravelFromPlayer, _maxDistanceToTravelFromPlayer);
                    if(previousTempDestination == _tempDestination)
                    {
                        _targetPositions.Remove(_pointsOnSurface.Find(p => p == previousTempDestination));
                        _tempDestination = GetRandomPointFromFurthestPoints(closestEnemy.transform.position, _targetPositions, _minDistanceToTravelFromPlayer, _maxDistanceToTravelFromPlayer);
                    }
                    // A zero result leaves _calculateNewPath set, so the pick is retried on the
                    // next frame.
                    if (_tempDestination != Vector2.zero)
                    {
                        _calculateNewPath = false;
                        SetVirtualDirectionImmediate(Vector2.zero);
                        if (_fleeTarget != null)
                        {
                            _fleeTarget.transform.position = transform.position;
                            _fleeTarget.transform.position = _tempDestination;
                        }
                    }
                    // Any pick ends wandering and restores the waypoint accuracy that DoWander
                    // changed.
                    _wanderPoints.Clear();
                    _isWandering = false;
                    _parameters.waypointAccuracy = _wayPointAccuracy;
                    _justStarted = false;
                    _isInPlayerRadius = true;
                }

                // Each frame with a path, the flag is cleared and every segment is checked. The
                // check uses a linecast and a 0.5-radius circle cast along the segment, and any
                // hit flags a new pick.
                if (_components.pathfinder.currentPath != null)
                {
                    _calculateNewPath = false;
                    waypoints = _components.pathfinder.currentPath.Waypoints.ToList();
                    if (waypoints.Count > 0)
                    {
                        for (int i = 0; i < waypoints.Count - 1; ++i)
                        {
                            Debug.DrawRay(waypoints[i].position, waypoints[i + 1].position - waypoints[i].position, Color.black);

                            // When the option is set, only segments where this object stands on
                            // the start or end surface are tested.
                            if (!_newPathOnlyIfPlayerOnSameSurfaceOfPath || (_newPathOnlyIfPlayerOnSameSurfaceOfPath && (_components.pathfinder.IsObjectOnSurface(gameObject, waypoints[i].surface.collider) || _components.pathfinder.IsObjectOnSurface(gameObject, waypoints[i + 1].surface.collider))))
                            {
                                if (Physics2D.Linecast(waypoints[i].position, waypoints[i + 1].position, _filter, _hits) != 0 || //Fixes the flee enemies pathfinding by shooting a ray between each position in waypoints, if the ray collides with
                                            Physics2D.CircleCast(waypoints[i].position, 0.5f, (waypoints[i + 1].position - waypoints[i].position), _filter, _hits, Vector2.Distance(waypoints[i + 1].position, waypoints[i].position)) != 0)                        // something else than terrain it means the object is trying to flee in a bad direction therefore it must update its path
                                {
                                    Debug.DrawRay(waypoints[i].position, waypoints[i + 1].position - waypoints[i].position, Color.red);
                                    // On the first blocked segment of the frame, the target is
                                    // parked on the character. Every candidate within 1 unit of
                                    // the path's final waypoint is also dropped, so that end is
                                    // not chosen again until the list is rebuilt.
                                    if (!_calculateNewPath)
                                    {
                                        if (_fleeTarget != null)
                                            _fleeTarget.transform.position = transform.position;
                                        _targetPositions.RemoveAll(p => Vector2.Distance(p, waypoints[waypoints.Count - 1].position) < 1.0f);
                                    }

                                    _calculateNewPath = true;
                                }
                            }
                        }
                    }
                    // Moving less than 0.1 units since the last frame counts as stuck, and this
                    // flags a new pick.
                    if (Vector2.Distance(_fleeingObject.transform.position, _previousFleeObjectPosition) < 0.1f)
                    {
                        _calculateNewPath = true;
                    }

                }

                // Below the boat's constructible bottom, the character is lifted to 1 unit above
                // it. It keeps its x when that x is within the boat's range; otherwise it goes to
                // the bottom-left corner. The target is moved along with it.
                if (_fleeingObject.transform.position.y < GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.y)
                {
                    if (_fleeingObject.transform.position.x >= GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.x && _fleeingObject.transform.position.x <= GameUtil.BoatManager.CurrentBoat.ConstructibleTopRight.x)
                        _fleeingObject.transform.position = new Vector2(_fleeingObject.transform.position.x, GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.y + 1);
                    else
                        _fleeingObject.transform.position = GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft + new Vector2(0, 1);
                    if (_fleeTarget != null)
                        _fleeTarget.transform.position = _fleeingObject.transform.position;
                }

                // Outside the boat's x range, a random in-band destination replaces the current
                // one and wandering ends.
                if(_fleeingObject.transform.position.x < GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft.x || _fleeingObject.transform.position.x > GameUtil.BoatManager.CurrentBoat.ConstructibleTopRight.x)
                {
                    if (_fleeTarget != null)
                    {
                        GameObject closestEnemy = GetClosestEnemy();
                        _fleeTarget.transform.position = GetRandomPointFromFurthestPoints(closestEnemy.transform.position, _targetPositions, _minDistanceToTravelFromPlayer, _maxDistanceToTravelFromPlayer);
                        _parameters.waypointAccuracy = _wayPointAccuracy;
                        _isWandering = false;
                    }
                }

                // When the threat is far, the full candidate list is restored and a pick is
                // flagged. Wandering runs only when enabled and a target exists, and only if there
                // is no path or wandering is already under way.
                if (!IsCatOrPlayerClose())
                {                    
                    _isInPlayerRadius = false;
                    _targetPositions = new List<Vector2>(_pointsOnSurface);
                    _calculateNewPath = true;
                    if (_wanderAroundTargetWhenFarFromPlayer && (_components.pathfinder.currentPath == null || _isWandering) && _fleeTarget != null)
                    {
                        DoWander();
                    }
                }
                else
                {
                    _isInPlayerRadius = true;

                    // DoTeleport runs only on frames where the threat is close, so a countdown's
                    // fade pauses while the threat is away.
                    if (_canTeleport)
                    {
                        DoTeleport();
                    }

                }

                if (_components.pathfinder.currentPath == null)
                {
                    _calculateNewPath = true;
                }
            }
            else
            {
                // With flee off, the code switches to the non-flee pathfinder and restarts,
                // mirroring the branch above.
                if (_nonFleeAStarPathfinder != null && _components.pathfinder != _nonFleeAStarPathfinder)
                {
                    _components.pathfinder.StopPathfinding();
                    _components.pathfinder = _nonFleeAStarPathfinder;
                    OnDisable();
                    OnEnable();
                    yield break;
                }
            }

            // These are saved after every adjustment in the pass, so the next frame compares
            // against final positions, including any teleport or clamp.
            _previousFleeObjectPosition = _fleeingObject.transform.position;
            _previousPlayerPosition = GameUtil.PlayerObject.transform.position;
            _previousCatPlayerPosition = GameUtil.CatObject.transform.position;
            yield return null;
        }
    }



    /// <summary>
    /// In co-op, returns the nearer of the player and the cat, with ties going to the player. In
    /// solo, it returns whichever of them is player 0.
    /// </summary>
    public GameObject GetClosestEnemy()
    {
        if (GameUtil.CoopMode)
        {

            if (Vector2.Distance(GameUtil.PlayerObject.transform.position, _fleeingObject.transform.position) > Vector2.Distance(GameUtil.CatObject.transform.position, _fleeingObject.transform.position))
            {
                return GameUtil.CatObject;
            }
            else
            {
                return GameUtil.PlayerObject;
            }
        }
        else
        {
            if (_catController._playerId == 0)//If the cat is player0 we flee from cat
            {
                return GameUtil.CatObject;
            }
            else
            {
                return GameUtil.PlayerObject; // otherwise from the player
            }
        }
    }

    /// <summary>
    /// Uses the same selection as GetClosestEnemy. In co-op, either one moving more than 0.1 units
    /// since the last frame counts.
    /// </summary>
    public bool HasCatOrPlayerMoved()
    {
        if (GameUtil.CoopMode)
        {
            return Vector2.Distance(GameUtil.PlayerObject.transform.position, _previousPlayerPosition) > 0.1f || Vector2.Distance(GameUtil.CatObject.transform.position, _previousCatPlayerPosition) > 0.1f;
        }
        else
        {
            if (_catController._playerId == 0)//If the cat is player0 we flee from cat
            {
                return Vector2.Distance(GameUtil.CatObject.transform.position, _previousCatPlayerPosition) > 0.1f;
            }
            else
            {
                return Vector2.Distance(GameUtil.PlayerObject.transform.position, _previousPlayerPosition) > 0.1f;
            }
        }
    }

    /// <summary>
    /// Distance is measured from this component's transform, while GetClosestEnemy measures from
    /// the Character.
    /// </summary>
    public bool IsCatOrPlayerClose()
    {
        if (GameUtil.CoopMode)
        {
            return Vector2.Distance(GameUtil.PlayerObject.transform.position, this.transform.position) < _minDistanceToCalculateNewPath || Vector2.Distance(GameUtil.CatObject.transform.position, this.transform.position) < _minDistanceToCalculateNewPath;
        }
        else
        {
            if (_catController._playerId == 0)//If the cat is player0 we flee from cat
            {
                return Vector2.Distance(GameUtil.CatObject.transform.position, this.transform.position) < _minDistanceToCalculateNewPath;
            }
            else
            {
                return Vector2.Distance(GameUtil.PlayerObject.transform.position, this.transform.position) < _minDistanceToCalculateNewPath;
            }
        }
    }

    /// <summary>
    /// A countdown starts at Time.time when there is no path and the roll beats
    /// _extraProbabilityToTeleport. Alpha then sinks toward 0 until _timeToWaitBeforeTeleport has
    /// passed. At that point the Character jumps to a random in-band point 1 unit up, alpha returns
    /// to 1 and the countdown clears. Since time is absolute, a threat that comes back after the
    /// wait triggers the jump at once.
    /// </summary>
    public void DoTeleport()
    {

        float randomValue = Random.value;
        if (_components.pathfinder.currentPath == null && randomValue < _extraProbabilityToTeleport && _timePathWentNull == 0)
        {
            if (randomValue < _extraProbabilityToTeleport)
            {
                _isRandomTeleport = true;
            }
            _timePathWentNull = Time.time;
        }

        

        if (_timePathWentNull != 0)
        {
            _alphaValue = Mathf.MoveTowards(_alphaValue, 0, _timeToWaitBeforeTeleport * Time.deltaTime);
        }
        else
        {
            _alphaValue = 1f;
        }

        if (_timePathWentNull != 0 && Time.time - _timePathWentNull >= _timeToWaitBeforeTeleport)
        {
            _alphaValue = 1f;
            GameObject closestEnemy = GetClosestEnemy();
            Vector2 point = GetRandomPointFromFurthestPoints(closestEnemy.transform.position, _targetPositions, _minDistanceToTravelFromPlayer, _maxDistanceToTravelFromPlayer);
            SetVirtualDirectionImmediate(Vector2.zero);
            _fleeingObject.transform.position = new Vector2(point.x, point.y + 1);
            if (_fleeTarget != null)
            {
                _fleeTarget.transform.position = transform.position;
            }
            _timePathWentNull = 0;
            _isRandomTeleport = false;
        }
        // Applied on every call, so sprites show full alpha whenever no countdown is running.
        for (int i = 0; i < _fleeingObjectSprites.Length; ++i)
        {
            Color color = _fleeingObjectSprites[i].color;
            color.a = _alphaValue;
            _fleeingObjectSprites[i].color = color;
        }
    }

    /// <summary>
    /// While fewer than two points exist, the method checks for ground within 10 units below the
    /// target. If there is ground, it records the ground 5 units to the right of the target, or
    /// else 5 units to the left, plus the target itself. Once two points exist, reaching one of
    /// them within waypointAccuracy moves the target to the other, so the character shuttles
    /// between them.
    /// </summary>
    public void DoWander()
    {
        if (_wanderPoints.Count < 2)
        {
            // Set to 1 so that arriving at a wander point is judged within 1 unit; picks and
            // retargets restore the captured value.
            _parameters.waypointAccuracy = 1f;
            RaycastHit2D raycastHitPosition = Physics2D.CircleCast(_fleeTarget.transform.position, 0.5f, Vector2.down, 10f, 1 << (int)LayerType.NAVIGATION);
            if (raycastHitPosition.collider != null)
            {
                Vector2 tempPos = _fleeTarget.transform.position;
                tempPos.x += 5.0f;

                RaycastHit2D raycastHit = Physics2D.CircleCast(tempPos, 0.5f, Vector2.down, 10f, 1 << (int)LayerType.NAVIGATION);
                if (raycastHit.collider != null)
                {
                    if (!_wanderPoints.Contains(raycastHit.point))
                        _wanderPoints.Add(raycastHit.point);
                }
                else
                {
                    tempPos = _fleeTarget.transform.position;
                    tempPos.x -= 5.0f;
                    raycastHit = Physics2D.CircleCast(tempPos, 0.5f, Vector2.down, 10f, 1 << (int)LayerType.NAVIGATION);
                    if (raycastHit.collider != null && !_wanderPoints.Contains(raycastHit.point))
                    {
                        _wanderPoints.Add(raycastHit.point);
                    }
                }

                if (!_wanderPoints.Contains(_fleeTarget.transform.position))
                {
                    _wanderPoints.Add(_fleeTarget.transform.position);
                }
            }
        }
        else
        {
            _isWandering = true;
            _calculateNewPath = true;
            if (Vector3.Distance(_wanderPoints[0], CurrentPositionOnGraph()) <= _parameters.waypointAccuracy)
            {
                _fleeTarget.transform.position = _wanderPoints[1];
            }
            else if (Vector3.Distance(_wanderPoints[1], CurrentPositionOnGraph()) <= _parameters.waypointAccuracy)
            {
                _fleeTarget.transform.position = _wanderPoints[0];
            }
        }
    }

    /// <summary>
    /// Keeps the point farthest from the target whose distance lies strictly inside the band. If
    /// nothing qualifies, it returns Vector2.zero. For points at 10, 25, 35 and 45 with a band of
    /// 20 to 40, it returns the 35 point.
    /// </summary>
    public Vector2 GetFurthestPointFromTarget(Vector2 target, List<Vector2> points, float minDistanceFromTarget = 0f, float maxDistanceFromTarget = 10000f)
    {
        float maxDistance = float.MinValue;
        Vector2 targetPosition = Vector2.zero;
        foreach (Vector2 point in points)
        {
            float distance = Vector2.Distance(point, target);
            if (distance > minDistanceFromTarget && distance < maxDistanceFromTarget && distance > maxDistance)
            {
                maxDistance = distance;
                targetPosition = point;
            }
        }
        return targetPosition;
    }

    /// <summary>
    /// Gathers every point strictly inside the band. If none fit, the band is widened by 5 on each
    /// side and the scan repeats, up to 100 times: 20–40 becomes 15–45, then 10–50. After that it
    /// returns a random match, or else any random point, or Vector2.zero for an empty list.
    /// </summary>
    public Vector2 GetRandomPointFromFurthestPoints(Vector2 target, List<Vector2> points, float minDistanceFromTarget = 0f, float maxDistanceFromTarget = 10000f)
    {
        List<Vector2> pointsWithinRange = new List<Vector2>();
        int attempts = 100;
        int attemptsCount = 0;
        if (points.Count > 0)
        {
            while (pointsWithinRange.Count <= 0 && attemptsCount < attempts)
            {
                foreach (Vector2 point in points)
                {
                    float distance = Vector2.Distance(point, target);
                    if (distance > minDistanceFromTarget && distance < maxDistanceFromTarget)
                    {
                        pointsWithinRange.Add(point);
                    }
                }
                minDistanceFromTarget -= 5f;
                maxDistanceFromTarget += 5f;
                attemptsCount++;
            }

            
        }

        if (pointsWithinRange.Count > 0)
        {
            return pointsWithinRange[Random.Range(0, pointsWithinRange.Count)];
        }
        if(points.Count > 0)
            return points[Random.Range(0, points.Count)];
        return Vector2.zero;
    }

}
