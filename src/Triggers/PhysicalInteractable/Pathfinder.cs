/*
 * Builds a graph whose nodes are the 2D edge colliders in the scene and whose links are crossings
 * or near-touching endpoints between them, plus registered teleport, jump and control links, then
 * runs a cost-ordered best-first search over it to turn a start and end position into a list of
 * waypoints. BuildGameGraph fills the shared _gameGraph dictionary and _totalGraphLength. The
 * Add/Remove methods only set _isDirty, and Update, GetRandomPoint and the search coroutines
 * rebuild first when that flag is set. Searches run as coroutines that yield after each batch of
 * expansions and report through a callback; FindWaypoints drives the same coroutine to completion
 * in one call. Heights above 800 are shifted by 1000 both when costing and when extra waypoints
 * are placed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using Object = System.Object;


[Obsolete("Please upgrade to new pathfinding system")]
public class Pathfinder : MonoBehaviour
{
    /// <summary>
    /// Inputs for TestPathfinding and for the per-frame test in Update; _testWayPoints receives the
    /// most recent result.
    /// </summary>
    public Pathfinder.Agent _testAgent;
    public Transform _testStartPoint;
    public Transform _testEndPoint;
    public bool _testPathfindingRealtime = false;

    /// <summary>
    /// Used three ways: as the side of the box in every downward cast that drops a position onto a
    /// surface, as the margin added around a collider's bounds when collecting neighbours, and as
    /// the largest endpoint gap (compared squared) still treated as a join between two colliders.
    /// </summary>
    public float _edgeOverlapTest = 1;

    public List<Pathfinder.Waypoint> _testWayPoints;

    /// <summary>
    /// Fired at the end of every BuildGameGraph, after the graph and total length are up to date.
    /// </summary>
    public ActionDelegate<Action> GraphRebuilt = new ActionDelegate<Action>();

    /// <summary>
    /// Registering only marks the graph dirty; the teleport is linked in on the next rebuild,
    /// triggered by Update or by a query that checks _isDirty.
    /// </summary>
    public void AddTeleport(Pathfinder.Teleport teleport)
    {
        _teleports.Add(teleport);
        _isDirty = true;
    }

    public void RemoveTeleport(Pathfinder.Teleport teleport)
    {
        _teleports.Remove(teleport);
        _isDirty = true;
    }

    public void AddJumpNode(Pathfinder.JumpNode jumpNode)
    {
        _jumpNodes.Add(jumpNode);
        _isDirty = true;
    }

    public void RemoveJumpNode(Pathfinder.JumpNode jumpNode)
    {
        _jumpNodes.Remove(jumpNode);
        _isDirty = true;
    }

    public void AddControlNode(Pathfinder.ControlNode controlNode)
    {
        _controlNodes.Add(controlNode);
        _isDirty = true;
    }

    public void RemoveControlNode(Pathfinder.ControlNode controlNode)
    {
        _controlNodes.Remove(controlNode);
        _isDirty = true;
    }

    /// <summary>
    /// Counts connections examined by the latest search; each search resets it, the search loops
    /// stop at 1000, and here it only feeds the log lines.
    /// </summary>
    private int _iterUsed = 0;
    /// <summary>
    /// Rebuilds unconditionally, then searches between the two test transforms. A null result means
    /// no edge collider lay below start or end, and a single waypoint is the start-only list a
    /// failed search returns, so only more than one waypoint counts as success. In async mode
    /// _testWayPoints is written by TestPathfindingResult whenever the callback fires.
    /// </summary>
    public void TestPathfinding(bool async = false)
    {
        BuildGameGraph();
        var startTime = Time.realtimeSinceStartup;
        if (!async)
        {
            _testWayPoints = FindWaypoints(_testStartPoint.position.XY(), _testEndPoint.position.XY(), _testAgent);
        }
        else
        {
            FindWaypointsAsync(_testStartPoint.position.XY(), _testEndPoint.position.XY(), _testAgent, TestPathfindingResult);
        }

        if(_testWayPoints == null)
        {
            Debug.LogError("Invalid start or end position");
            return;
        }

        if (_testWayPoints.Count > 1)
        {
            Debug.Log("Success in " + (Time.realtimeSinceStartup - startTime) + "s in " + _iterUsed);
        }
        else
        {
            Debug.LogError("Error in the algorithm in " + _iterUsed);
        }
    }

    private void TestPathfindingResult(bool success, List<Waypoint> path)
    {
        _testWayPoints = path;
    }

    /// <summary>
    /// Sum of all segment lengths in collider-local units, recomputed by each BuildGameGraph and
    /// used as the range for random draws.
    /// </summary>
    private float _totalGraphLength = 0;
    /// <summary>
    /// Set by the Add/Remove methods and cleared at the end of BuildGameGraph.
    /// </summary>
    public bool _isDirty;

    /// <summary>
    /// Picks a segment with probability proportional to its local length by subtracting lengths
    /// from a uniform draw until it reaches zero, then returns a uniform point on that segment in
    /// world space. Example: lengths 3 and 7 (total 10) with a draw of 5 give 5-3=2, then 2-7=-5,
    /// so the second segment is chosen. The walk order matches the order BuildGameGraph summed in,
    /// since the dictionary is not changed in between.
    /// </summary>
    public Vector2 GetRandomPoint()
    {
        if(_isDirty)
            BuildGameGraph();

        Vector2 toRet = Vector2.zero;
        float random = UnityEngine.Random.Range(0, _totalGraphLength);

        foreach (var edgeCollider in _gameGraph.Keys)
        {
            for (int i = 1; i < edgeCollider.pointCount; i++)
            {
                Vector2 segment = edgeCollider.points[i] - edgeCollider.points[i - 1];
                float valueToSub = segment.magnitude;
                random-=valueToSub;
                if (random <= 0)
                {
                    // Lengths come from local points but the point is placed between world points,
                    // so a scaled collider is weighted by its unscaled length.
                    toRet = Vector2.Lerp(GetWorldPoint(edgeCollider, i), GetWorldPoint(edgeCollider, i - 1), UnityEngine.Random.value);
                    return toRet;
                }
            }
        }

        // Reached only when the draw is never used up, as with an empty graph, giving
        // Vector2.zero.
        return toRet;
    }

    /// <summary>
    /// Uses the graph as it stands, without rebuilding when dirty. Once the draw falls to zero it
    /// stays below zero, so every later segment of a connected surface also contributes one random
    /// point; a candidate is kept if it lies in a constructible zone and strictly between the two
    /// distances from target. Surfaces with no links neither subtract nor contribute, so the draw
    /// may never reach zero and the list can come back empty.
    /// </summary>
    public List<Vector2> GetFurthestPointsFromTargetInConstructibleZone(
        Vector2 target,
        float minDistanceFromTarget = 0,
        float maxDistanceFromTarget = 10000)
    {
        Vector2 toRet = Vector2.zero;
        float random = UnityEngine.Random.Range(0, _totalGraphLength);
        List<SurfaceConnection> surfaceConnections = new List<SurfaceConnection>();

        var points = new List<Vector2>();

        foreach (var edgeCollider in _gameGraph.Keys)
        {
            if (_gameGraph.TryGetValue(edgeCollider, out surfaceConnections) && surfaceConnections.Count > 0)
            {
                for (int i = 1; i < edgeCollider.pointCount; i++)
                {
                    Vector2 point = Vector2.zero;
                    Vector2 segment = edgeCollider.points[i] - edgeCollider.points[i - 1];
                    float valueToSub = segment.magnitude;
                    random -= valueToSub;
                    if (random <= 0)
                    {
                        point = Vector2.Lerp(GetWorldPoint(edgeCollider, i), GetWorldPoint(edgeCollider, i - 1), UnityEngine.Random.value);
                    }
                    else
                        continue;

                    if (GameUtil.BoatManager.IsPointInConstructibleZone(point))
                    {
                        var distance = Vector2.Distance(point, target);
                        if (distance > minDistanceFromTarget && distance < maxDistanceFromTarget)
                        {
                            points.Add(point);
                        }
                    }
                }
            }
        }

        // The comparer measures b before a, so the farthest point comes first.
        points.Sort((a, b) => Vector2.Distance(b, target).CompareTo(Vector2.Distance(a, target)));
        return points;
    }

    /// <summary>
    /// Rebuilds from scratch: every EdgeCollider2D on the EDGE_COLLIDER layer inside a box centred
    /// on the origin gets an entry holding its physical contacts, then teleports, jump nodes and
    /// control nodes are attached to the surface found below their start transform.
    /// </summary>
    private void BuildGameGraph()
    {
        // Clearing first matters because GetSurfaceContacts returns an existing entry unchanged;
        // without it old contacts would survive the rebuild.
        _gameGraph.Clear();

        // 1000 * 250 gives 250000 units per side; only x and y are used by the 2D overlap.
        var size = Vector3.one * 1000 * 250;
        var worldColliders = Physics2D.OverlapBoxAll(Vector2.zero, size, 0,
            1 << (int)Layers.Type.EDGE_COLLIDER);
        int hits = worldColliders.Length;

        for (int i = 0; i < hits; i++)
        {
            var edgeCollider = worldColliders[i] as EdgeCollider2D;
            if (edgeCollider != null)
            {
                // The returned list is not needed here; the call is made for the entry it stores
                // in _gameGraph.
                GetSurfaceContacts(edgeCollider);
            }
        }

        // Start and end transforms are dropped straight down up to 10000 units, and the link is
        // added only when both land on an edge collider, and only to the start surface's list, so
        // a teleport is one-way. The indexer expects the start surface to have been registered by
        // the overlap pass above.
        for (int i = 0; i < _teleports.Count; i++)
        {
            RaycastHit2D startPointCast = Physics2D.Raycast(_teleports[i].startPoint.position, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);
            RaycastHit2D endPointCast = Physics2D.Raycast(_teleports[i].endPoint.position, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

            var startPointCollider = startPointCast.collider as EdgeCollider2D;
            var endPointCollider = endPointCast.collider as EdgeCollider2D;

            if (startPointCollider != null && endPointCollider != null)
            {
                SurfaceConnection endCollider = new SurfaceConnection();
                endCollider.type = Pathfinder.ConnectionType.Teleport;
                endCollider.teleport = _teleports[i];
                endCollider.otherSurface = endPointCollider;
                endCollider.surfaceEndPoint = endPointCast.point;
                endCollider.connectionPoint = startPointCast.point;
                _gameGraph[startPointCollider].Add(endCollider);
            }
        }

        // Jump nodes follow the same rule as teleports; whether an agent may take them is decided
        // later in GetConnectionsFor.
        foreach (var jn in _jumpNodes)
        {
            RaycastHit2D startLocation = Physics2D.Raycast(jn.startLocation.position, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);
            RaycastHit2D intendedEndLocation = Physics2D.Raycast(jn.intendedEndLocation.position, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

            var startPointCollider = startLocation.collider as EdgeCollider2D;
            var endPointCollider = intendedEndLocation.collider as EdgeCollider2D;

            if (startPointCollider != null && endPointCollider != null)
            {
                SurfaceConnection endCollider = new SurfaceConnection();
                endCollider.type = Pathfinder.ConnectionType.Jump;
                endCollider.jumpNode = jn;
                endCollider.surfaceEndPoint = intendedEndLocation.point;
                endCollider.otherSurface = endPointCollider;
                endCollider.connectionPoint = startLocation.point;
                _gameGraph[startPointCollider].Add(endCollider);
            }
        }

        // Control nodes likewise, filtered later by canUseControlNodes.
        foreach (var cn in _controlNodes)
        {
            RaycastHit2D startLocation = Physics2D.Raycast(cn.startLocation.position, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);
            RaycastHit2D intendedEndLocation = Physics2D.Raycast(cn.intendedEndLocation.position, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

            var startPointCollider = startLocation.collider as EdgeCollider2D;
            var endPointCollider = intendedEndLocation.collider as EdgeCollider2D;

            if (startPointCollider != null && endPointCollider != null)
            {
                SurfaceConnection endCollider = new SurfaceConnection();
                endCollider.type = Pathfinder.ConnectionType.Control;
                endCollider.controlNode = cn;
                endCollider.surfaceEndPoint = intendedEndLocation.point;
                endCollider.otherSurface = endPointCollider;
                endCollider.connectionPoint = startLocation.point;
                _gameGraph[startPointCollider].Add(endCollider);
            }
        }

        // Summed over the surfaces registered above, in local point space, for the random-point
        // methods.
        _totalGraphLength = 0;
        foreach (var edgeCollider in _gameGraph.Keys)
        {
            for (int i = 1; i < edgeCollider.pointCount; i++)
            {
                Vector2 segment = edgeCollider.points[i] - edgeCollider.points[i - 1];
                _totalGraphLength+= segment.magnitude;
            }
        }

        // Cleared before GraphRebuilt fires, so a handler that queries the graph does not start
        // another rebuild.
        _isDirty = false;
        ActionDelegateOverride.Invoke(GraphRebuilt);
    }

    void Start()
    {
        // Built once here so queries have data before the first Update.
        BuildGameGraph();
    }

    void Update()
    {
        // However many nodes were added or removed since the last frame, the graph is rebuilt at
        // most once per frame.
        if(_isDirty)
        {
            BuildGameGraph();
        }

        if(_testPathfindingRealtime)
        {
            // Searches synchronously every frame from the player to the test end point.
            _testWayPoints = FindWaypoints(GameUtil.PlayerObject.transform.position, _testEndPoint.position, _testAgent);
        }
    }

    /// <summary>
    /// One search state: lastSurface is the collider the route currently ends on, guaranteedCost
    /// the cost travelled so far, and estimatedCost the straight CalculateCost from the last point
    /// to the goal; their sum orders the open list. Each expansion copies wayPoints and
    /// exploredSurfaces, so no two paths share a list. endRaycast is filled only by the flee
    /// search, to remember which goal a finished path reached.
    /// </summary>
    private class Path
    {
        public EdgeCollider2D lastSurface;
        public float guaranteedCost;
        public float estimatedCost;
        public List<Waypoint> wayPoints = new List<Waypoint>();
        public List<EdgeCollider2D> exploredSurfaces = new List<EdgeCollider2D>();
        public RaycastHit2D endRaycast;

    }

    /// <summary>
    /// Per-searcher options: capabilities gate jump and control links in GetConnectionsFor, and
    /// isFleeing makes FindWaypointsCoroutine drop steps onto the surface under the player.
    /// </summary>
    [Serializable]
    public class Agent
    {
        [Serializable]
        public struct Capabilities
        {
            public bool canUseJumpNodes;
            public bool canUseControlNodes;
        }

        /// <summary>
        /// Both default to false, so a new agent follows only physical and teleport links.
        /// </summary>
        public Capabilities capabilities = new Capabilities()
        {
            canUseControlNodes = false,
            canUseJumpNodes = false,
        };

        public bool isFleeing;
    }

    public enum ConnectionType
    {
        PhysicallyConnected,
        Teleport,
        Jump,
        Control
    }

    /// <summary>
    /// type records how this point is reached from the previous one; jumpNode and controlNode are
    /// set only on the waypoint where such a link starts, and the landing point after it is
    /// PhysicallyConnected.
    /// </summary>
    public struct Waypoint
    {
        public Vector2 position;
        public ConnectionType type;
        public JumpNode jumpNode;
        public ControlNode controlNode;
    }

    /// <summary>
    /// A directed link out of the surface it is stored under: connectionPoint is where it leaves
    /// that surface and surfaceEndPoint where it lands on otherSurface. Physical contacts leave
    /// surfaceEndPoint at zero, since they leave and arrive at the same point.
    /// </summary>
    protected class SurfaceConnection
    {
        public ConnectionType type = ConnectionType.PhysicallyConnected;

        public EdgeCollider2D otherSurface;
        public Vector2 connectionPoint;
        public Vector2 surfaceEndPoint;

        public Teleport teleport;
        public JumpNode jumpNode;
        public ControlNode controlNode;

    }

    public class Teleport
    {
        public Transform startPoint;
        public Transform endPoint;
    }

    public class JumpNode
    {
        public Transform startLocation;
        public Transform intendedEndLocation;
        public Vector2 jumpInputDirection;
    }

    public class ControlNode
    {
        public Transform startLocation;
        public Transform intendedEndLocation;
        public List<Command> commands;

        [Serializable]
        public struct Command
        {
            public float duration;
            public InputType input;
            public Vector2 inputDirection;
        }
    }

    /// <summary>
    /// succeeded is false with null waypoints when start or end has no surface below it, and false
    /// with the start-only list when the search runs out.
    /// </summary>
    public delegate void PathFindingCallback(bool succeeded, List<Waypoint> waypoints);

    /// <summary>
    /// Maps each registered surface to its outgoing links; shared by the rebuild, random-point and
    /// search methods.
    /// </summary>
    protected Dictionary<EdgeCollider2D, List<SurfaceConnection>> _gameGraph = new Dictionary<EdgeCollider2D, List<SurfaceConnection>>();

    /// <summary>
    /// Static, so one batch size applies to every Pathfinder; the coroutines yield a frame after
    /// this many paths are expanded.
    /// </summary>
    public static int MaxIterationsPerFrame = 100;

    private List<Pathfinder.Teleport> _teleports = new List<Teleport>();
    private List<Pathfinder.JumpNode> _jumpNodes = new List<JumpNode>();
    private List<Pathfinder.ControlNode> _controlNodes = new List<ControlNode>();

    /// <summary>
    /// Reused buffer for OverlapBoxNonAlloc, so at most 10 colliders, the surface itself included,
    /// are considered per contact search.
    /// </summary>
    protected Collider2D[] _touchingColliders = new Collider2D[10];

    /// <summary>
    /// Appends the goal point to a finished path. If the goal and the last waypoint differ in
    /// height by 800 or more, a copy of the last waypoint moved 1000 up (goal at or above 800) or
    /// 1000 down goes in first. Example: last y=100, goal y=1050: the gap is 950 and the goal is
    /// above 800, so a waypoint at y=1100 and then the goal are added. The path's own list is
    /// changed and returned.
    /// </summary>
    private List<Waypoint> ProcessValidPath(Path validPath, RaycastHit2D endRaycast)
    {
        if(Mathf.Abs(endRaycast.point.y - validPath.wayPoints[validPath.wayPoints.Count - 1].position.y) >= 800f)
        {
            if (endRaycast.point.y >= 800f)
            {
                var newWaypoint = validPath.wayPoints[validPath.wayPoints.Count - 1];
                newWaypoint.position += Vector2.up * 1000f;
                newWaypoint.type = validPath.wayPoints[validPath.wayPoints.Count - 1].type;
                validPath.wayPoints.Add(newWaypoint);
            }
            else
            {
                var newWaypoint = validPath.wayPoints[validPath.wayPoints.Count - 1];
                newWaypoint.position -= Vector2.up * 1000f;
                newWaypoint.type = validPath.wayPoints[validPath.wayPoints.Count - 1].type;
                validPath.wayPoints.Add(newWaypoint);
            }
        }

        validPath.wayPoints.Add(new Waypoint() {position = endRaycast.point, type = ConnectionType.PhysicallyConnected });
        return validPath.wayPoints;
    }

    /// <summary>
    /// Starts the search as a coroutine on this component; the callback fires once, possibly frames
    /// later.
    /// </summary>
    public void FindWaypointsAsync(Vector2 startPosition, Vector2 endPosition, Agent agent, PathFindingCallback callback)
    {
        StartCoroutine(FindWaypointsCoroutine(startPosition, endPosition, agent, callback));
    }

    public void FindWaypointsFlee(Vector2 startPosition, Vector2[] endPositions, Agent agent,  PathFindingCallback callback)
    {
        StartCoroutine(FindWaypointsFleeCoroutine(startPosition, endPositions, agent, callback));
    }

    /// <summary>
    /// Runs a separate best-first search toward each end position from one shared starting path,
    /// and keeps every path that reaches a goal surface rather than stopping at the first. Surfaces
    /// under the player are skipped here whatever agent.isFleeing says. Goals with no surface below
    /// them are skipped; when no goal is reached the callback gets the start-only list.
    /// </summary>
    private IEnumerator FindWaypointsFleeCoroutine(Vector2 startPosition, Vector2[] endPositions, Agent agent, PathFindingCallback callback)
    {
        if (_isDirty)
            BuildGameGraph();

        List<Vector2> wayPoints = new List<Vector2>();

        RaycastHit2D startRaycast = Physics2D.BoxCast(startPosition, Vector2.one * _edgeOverlapTest, 0, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

        var startingCollider = startRaycast.collider as EdgeCollider2D;

        List<Path> goodPaths = new List<Path>();
        List<RaycastHit2D> endRaycasts = new List<RaycastHit2D>();
        Path startingPath = new Path();
        startingPath.lastSurface = startingCollider;
        startingPath.wayPoints.Add(new Waypoint() { position = startRaycast.point });
        startingPath.exploredSurfaces.Add(startingCollider);
        startingPath.guaranteedCost = 0;

        for (int x = 0; x < endPositions.Length; x++)
        {

            RaycastHit2D endRaycast = Physics2D.BoxCast(endPositions[x], Vector2.one * _edgeOverlapTest, 0, Vector2.down,
                10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

            var endCollider = endRaycast.collider as EdgeCollider2D;

            // Checked inside the loop, so with an empty endPositions array a missing start surface
            // falls through to the failure callback with the start-only list.
            if (startingCollider == null)
            {
                callback.Invoke(false, null);
                yield break;
            }

            if (endCollider == null)
                continue;

            List<Path> possiblePaths = new List<Path>();


            // The starting path is reused for every goal, so only its estimate is refreshed.
            startingPath.estimatedCost = CalculateCost(startRaycast.point, endRaycast.point);
            possiblePaths.Add(startingPath);

            // Each goal gets its own budget of 1000 examined connections; the cap is checked only
            // between frames, so one batch can run past it.
            _iterUsed = 0;
            while (possiblePaths.Count > 0 && _iterUsed < 1000)
            {
                for (int iter = 0; iter < MaxIterationsPerFrame && possiblePaths.Count > 0; iter++)
                {
                    possiblePaths.Sort((a, b) =>
                        (a.guaranteedCost + a.estimatedCost).CompareTo(b.guaranteedCost + b.estimatedCost));

                    var currentPath = possiblePaths[0];
                    possiblePaths.RemoveAt(0);

                    // A finished path is recorded but still expanded below, so the search goes on
                    // until the open list empties or the budget runs out.
                    if (currentPath.lastSurface == endCollider)
                    {
                        currentPath.endRaycast = endRaycast;
                        goodPaths.Add(currentPath);
                    }

                    var connections = GetConnectionsFor(agent, currentPath.lastSurface);
                    for (int i = 0; i < connections.Count; i++)
                    {
                        _iterUsed++;

                        var potentialNext = connections[i].otherSurface;

                        // Links onto the surface the player stands on are not followed; the same
                        // test is repeated before the new path is queued.
                        if (!IsPointOnSurface(GameUtil.PlayerObject.transform.position, potentialNext))
                        {
                            if (potentialNext != null && !currentPath.exploredSurfaces.Contains(potentialNext))
                            {
                                if (wayPoints.Count > 1)
                                {
                                    if ((currentPath.wayPoints[currentPath.wayPoints.Count - 1].position -
                                         connections[i].connectionPoint).sqrMagnitude <
                                        _edgeOverlapTest * _edgeOverlapTest)
                                        continue;
                                }

                                Path newPath = new Path();
                                newPath.lastSurface = potentialNext;
                                newPath.wayPoints =
                                    new List<Waypoint>(currentPath.wayPoints);

                                if (Mathf.Abs(connections[i].connectionPoint.y - currentPath.wayPoints[currentPath.wayPoints.Count - 1].position.y) >= 800f)
                                {
                                    if (connections[i].connectionPoint.y >= 800f)
                                    {
                                        var prevPoint = new Waypoint();
                                        prevPoint.position = currentPath.wayPoints[currentPath.wayPoints.Count - 1].position + Vector2.up * 1000f;
                                        var newPoint = prevPoint;
                                        newPoint.type = connections[i].type;
                                        newPath.wayPoints.Add(newPoint);
                                    }
                                    else
                                    {
                                        var prevPoint = new Waypoint();
                                        prevPoint.position = currentPath.wayPoints[currentPath.wayPoints.Count - 1].position - Vector2.up * 1000f;
                                        var newPoint = prevPoint;
                                        newPoint.type = connections[i].type;
                                        newPath.wayPoints.Add(newPoint);
                                    }
                                }

                                var wayPoint = new Waypoint();
                                wayPoint.type = connections[i].type;
                                wayPoint.position = connections[i].connectionPoint;
                                wayPoint.jumpNode = connections[i].jumpNode;
                                wayPoint.controlNode = connections[i].controlNode;

                                newPath.wayPoints.Add(wayPoint);
                                if (connections[i].type == ConnectionType.Jump ||
                                    connections[i].type == ConnectionType.Control ||
                                    connections[i].type == ConnectionType.Teleport)
                                {
                                    newPath.wayPoints.Add(new Waypoint()
                                    {
                                        position = connections[i].surfaceEndPoint,
                                        type = ConnectionType.PhysicallyConnected
                                    });
                                }

                                newPath.exploredSurfaces =
                                    new List<EdgeCollider2D>(currentPath.exploredSurfaces);
                                newPath.exploredSurfaces.Add(potentialNext);

                                if (connections[i].type == ConnectionType.Jump ||
                                    connections[i].type == ConnectionType.Control)
                                {
                                    newPath.guaranteedCost = currentPath.guaranteedCost + CalculateCost(
                                        currentPath.wayPoints[currentPath.wayPoints.Count - 1].position,
                                        connections[i].connectionPoint) + CalculateCost(connections[i].connectionPoint, connections[i].surfaceEndPoint);
                                    newPath.estimatedCost = CalculateCost(connections[i].surfaceEndPoint, endRaycast.point);
                                }
                                else
                                {
                                    newPath.guaranteedCost = currentPath.guaranteedCost + CalculateCost(
                                        currentPath.wayPoints[currentPath.wayPoints.Count - 1].position,
                                        connections[i].connectionPoint);
                                    newPath.estimatedCost = CalculateCost(connections[i].connectionPoint,
                                        endRaycast.point);
                                }

                                if (!IsPointOnSurface(GameUtil.PlayerObject.transform.position, potentialNext))
                                {
                                    possiblePaths.Add(newPath);
                                }
                            }
                        }
                    }
                }

                yield return null;
            }
        }

        if (goodPaths.Count > 0)
        {
            // The cheapest total across all goals wins; its estimatedCost is the straight
            // remainder from its last link to its own goal.
            goodPaths.Sort((a, b) =>
                (a.guaranteedCost + a.estimatedCost).CompareTo(b.guaranteedCost + b.estimatedCost));
            var validPath = goodPaths[0];
            callback.Invoke(true, ProcessValidPath(validPath, validPath.endRaycast));
        }

        else
        {
            callback.Invoke(false, startingPath.wayPoints);
        }
    }

    /// <summary>
    /// Drops the point with the same downward box cast used for start and end positions and
    /// compares the first edge collider hit with surface, so any point above the surface within
    /// 10000 units counts as on it.
    /// </summary>
    public bool IsPointOnSurface(Vector2 point, EdgeCollider2D surface)
    {
        RaycastHit2D startRaycast = Physics2D.BoxCast(point, Vector2.one * _edgeOverlapTest, 0, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

        var currentSurface = startRaycast.collider as EdgeCollider2D;
        if (surface == currentSurface)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Best-first search from the surface under start to the surface under end. Each step sorts the
    /// open list by guaranteedCost + estimatedCost, takes the cheapest, finishes if it already ends
    /// on the goal surface, and otherwise queues one new path per allowed link to a surface that
    /// path has not visited. Visited sets are per path, so different routes may cross the same
    /// surface.
    /// </summary>
    private IEnumerator FindWaypointsCoroutine(Vector2 startPosition, Vector2 endPosition, Agent agent, PathFindingCallback callback)
    {
        if (_isDirty)
            BuildGameGraph();

        List<Vector2> wayPoints = new List<Vector2>();

        // Box casts of side _edgeOverlapTest straight down up to 10000 units place both positions
        // on the first edge collider below them.
        RaycastHit2D startRaycast = Physics2D.BoxCast(startPosition, Vector2.one * _edgeOverlapTest, 0, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);
        RaycastHit2D endRaycast = Physics2D.BoxCast(endPosition, Vector2.one * _edgeOverlapTest, 0, Vector2.down, 10000, 1 << (int)Layers.Type.EDGE_COLLIDER);

        var startingCollider = startRaycast.collider as EdgeCollider2D;
        var endCollider = endRaycast.collider as EdgeCollider2D;

        if (startingCollider == null || endCollider == null)
        {
            callback.Invoke(false, null);
            yield break;
        }

        List<Path> possiblePaths = new List<Path>();
        Path startingPath = new Path();
        startingPath.lastSurface = startingCollider;
        startingPath.wayPoints.Add(new Waypoint() { position = startRaycast.point });
        startingPath.exploredSurfaces.Add(startingCollider);
        startingPath.guaranteedCost = 0;
        startingPath.estimatedCost = CalculateCost(startRaycast.point, endRaycast.point);
        possiblePaths.Add(startingPath);

        _iterUsed = 0;
        while (possiblePaths.Count > 0 && _iterUsed < 1000)
        {
            for (int iter = 0; iter < MaxIterationsPerFrame && possiblePaths.Count > 0; iter++)
            {
                // The whole list is re-sorted before every pop.
                possiblePaths.Sort((a, b) => (a.guaranteedCost + a.estimatedCost).CompareTo(b.guaranteedCost + b.estimatedCost));

                var currentPath = possiblePaths[0];
                possiblePaths.RemoveAt(0);

                if (currentPath.lastSurface == endCollider)
                {
                    callback.Invoke(true, ProcessValidPath(currentPath, endRaycast));
                    yield break;
                }

                var connections = GetConnectionsFor(agent, currentPath.lastSurface);
                for (int i = 0; i < connections.Count; i++)
                {
                    _iterUsed++;

                    var potentialNext = connections[i].otherSurface;

                    // Null targets and surfaces already on this path are skipped, which keeps a
                    // path from looping.
                    if (potentialNext != null && !currentPath.exploredSurfaces.Contains(potentialNext))
                    {
                        if (wayPoints.Count > 1)
                        {
                            if ((currentPath.wayPoints[currentPath.wayPoints.Count - 1].position - connections[i].connectionPoint).sqrMagnitude < _edgeOverlapTest * _edgeOverlapTest)
                                continue;
                        }

                        Path newPath = new Path();
                        newPath.lastSurface = potentialNext;
                        newPath.wayPoints = new List<Waypoint>(currentPath.wayPoints);

                        // A height gap of 800 or more between the last waypoint and the link start
                        // inserts a waypoint 1000 above or below the last one, tagged with the
                        // link type. Example: last y=30, link at y=1020: the gap is 990 and the
                        // link is above 800, so a waypoint at y=1030 precedes the link point.
                        if (Mathf.Abs(connections[i].connectionPoint.y - currentPath.wayPoints[currentPath.wayPoints.Count - 1].position.y) >= 800f)
                        {
                            if (connections[i].connectionPoint.y >= 800f)
                            {
                                var prevPoint = new Waypoint();
                                prevPoint.position = currentPath.wayPoints[currentPath.wayPoints.Count - 1].position + Vector2.up * 1000f;
                                var newPoint = prevPoint;
                                newPoint.type = connections[i].type;
                                newPath.wayPoints.Add(newPoint);
                            }
                            else
                            {
                                var prevPoint = new Waypoint();
                                prevPoint.position = currentPath.wayPoints[currentPath.wayPoints.Count - 1].position - Vector2.up * 1000f;
                                var newPoint = prevPoint;
                                newPoint.type = connections[i].type;
                                newPath.wayPoints.Add(newPoint);
                            }
                        }

                        var wayPoint = new Waypoint();
                        wayPoint.type = connections[i].type;
                        wayPoint.position = connections[i].connectionPoint;
                        wayPoint.jumpNode = connections[i].jumpNode;
                        wayPoint.controlNode = connections[i].controlNode;

                        newPath.wayPoints.Add(wayPoint);
                        // Non-physical links also append their landing point, so the route
                        // continues from where the link arrives.
                        if (connections[i].type == ConnectionType.Jump || connections[i].type == ConnectionType.Control || connections[i].type == ConnectionType.Teleport)
                        {
                            newPath.wayPoints.Add(new Waypoint() { position = connections[i].surfaceEndPoint, type = ConnectionType.PhysicallyConnected });
                        }

                        newPath.exploredSurfaces = new List<EdgeCollider2D>(currentPath.exploredSurfaces);
                        newPath.exploredSurfaces.Add(potentialNext);

                        // Jump and control links add both the walk to the link start and the
                        // link's own span, then estimate from the landing point; teleports and
                        // physical contacts add only the walk to connectionPoint and estimate from
                        // there.
                        if (connections[i].type == ConnectionType.Jump || connections[i].type == ConnectionType.Control)
                        {
                            newPath.guaranteedCost = currentPath.guaranteedCost + CalculateCost(currentPath.wayPoints[currentPath.wayPoints.Count - 1].position, connections[i].connectionPoint) + CalculateCost(connections[i].connectionPoint, connections[i].surfaceEndPoint);
                            newPath.estimatedCost = CalculateCost(connections[i].surfaceEndPoint, endRaycast.point);
                        }
                        else
                        {
                            newPath.guaranteedCost = currentPath.guaranteedCost + CalculateCost(currentPath.wayPoints[currentPath.wayPoints.Count - 1].position, connections[i].connectionPoint);
                            newPath.estimatedCost = CalculateCost(connections[i].connectionPoint, endRaycast.point);
                        }

                        // Fleeing agents drop routes onto the surface under the player; other
                        // agents keep every route.
                        if(agent.isFleeing && !IsPointOnSurface(GameUtil.PlayerObject.transform.position,potentialNext))
                        {
                            possiblePaths.Add(newPath);
                        }
                        else if(!agent.isFleeing)
                        {
                            possiblePaths.Add(newPath);
                        }
                        
                    }
                }
            }

            yield return null;
        }
        // Reached when the open list empties or the budget is spent; the caller still gets a
        // non-null list holding only the start point.
        callback.Invoke(false, startingPath.wayPoints);
    }


    /// <summary>
    /// Runs the coroutine synchronously by calling MoveNext until it ends, so no frame passes at
    /// the yields. Returns null when start or end has no surface below, the start-only list on
    /// failure, and the full route on success.
    /// </summary>
    public List<Pathfinder.Waypoint> FindWaypoints(Vector2 startPosition, Vector2 endPosition, Agent agent)
    {
        List<Waypoint> toRet = new List<Waypoint>();
        var enumerable = FindWaypointsCoroutine(startPosition, endPosition, agent, (succ, path) =>
        {
            toRet = path;
        });

        while (enumerable.MoveNext())
        {
        }

        return toRet;
    }

    /// <summary>
    /// Straight distance after moving any point above y=800 down by 1000. Example: (0,50) to
    /// (3,1054) becomes (0,50) to (3,54), cost 5.
    /// </summary>
    private float CalculateCost(Vector2 startPoint, Vector2 endPoint)
    {
        if (startPoint.y > 800f)
            startPoint.y -= 1000f;
        
        if (endPoint.y > 800f)
            endPoint.y -= 1000f;

        return (endPoint - startPoint).magnitude;
    }

    /// <summary>
    /// Builds a fresh list on each call. Teleport and physical links are always allowed; jump and
    /// control links only when the agent's matching capability is set. A surface with no entry
    /// yields an empty list, which ends that path.
    /// </summary>
    protected virtual List<SurfaceConnection> GetConnectionsFor(Agent agent, EdgeCollider2D surface)
    {
        List<SurfaceConnection> toRet = new List<SurfaceConnection>();

        if (!_gameGraph.ContainsKey(surface))
            return toRet;

        foreach (var connection in _gameGraph[surface])
        {
            if (connection.type == ConnectionType.Jump)
            {
                if(agent.capabilities.canUseJumpNodes)
                {
                    toRet.Add(connection);
                }
            }
            else if (connection.type == ConnectionType.Control)
            {
                if(agent.capabilities.canUseControlNodes)
                {
                    toRet.Add(connection);
                }
            }
            else
            {
                toRet.Add(connection);
            }
        }

        return toRet;
    }

    /// <summary>
    /// Returns the stored list when the surface is already registered. Otherwise it collects edge
    /// colliders overlapping the surface's grown bounds, keeps those that cross or nearly touch it,
    /// and stores and returns the list. Links go only under surface; the reverse links appear when
    /// the other collider is processed.
    /// </summary>
    protected virtual List<SurfaceConnection> GetSurfaceContacts(EdgeCollider2D surface)
    {
        if (_gameGraph.ContainsKey(surface))
            return _gameGraph[surface];

        List<SurfaceConnection> toRet = new List<SurfaceConnection>();
        // Adding 2 * _edgeOverlapTest to the size widens each side by _edgeOverlapTest; with a
        // value of 1 a 4x2 box becomes 6x4.
        int hits = Physics2D.OverlapBoxNonAlloc(surface.bounds.center, surface.bounds.size + Vector3.one * 2 * _edgeOverlapTest, 0, _touchingColliders, 1 << (int)Layers.Type.EDGE_COLLIDER);

        for (int i = 0; i < hits; i++)
        {
            var edgeCollider = _touchingColliders[i] as EdgeCollider2D;

            if (edgeCollider != surface)
            {
                var found = false;

                var intersection = GetIntersectionBetweenSurfaces(surface, edgeCollider, out found);

                if (found)
                {
                    var connection = new SurfaceConnection();
                    connection.type = ConnectionType.PhysicallyConnected;
                    connection.otherSurface = edgeCollider;
                    connection.connectionPoint = intersection;

                    toRet.Add(connection);
                }
            }
        }

        _gameGraph.Add(surface, toRet);
        return toRet;
    }

    private Vector2 GetWorldPoint(EdgeCollider2D surface, int index)
    {
        // Collider points are local, so the collider offset is added before transforming to world
        // space.
        return surface.transform.TransformPoint(surface.points[index] + surface.offset);
    }

    /// <summary>
    /// Tries every segment pair first and returns the first crossing. Failing that, it tests four
    /// endpoint pairs in a fixed order and returns the midpoint of the first pair within
    /// _edgeOverlapTest whose joining line hits no solid obstacle. Otherwise found stays false and
    /// Vector2.zero is returned.
    /// </summary>
    private Vector2 GetIntersectionBetweenSurfaces(EdgeCollider2D surface1, EdgeCollider2D surface2, out bool found)
    {
        found = false;

        for (int i = 1; i < surface1.pointCount; i++)
        {
            var pA1 = GetWorldPoint(surface1, i - 1);
            var pA2 = GetWorldPoint(surface1, i);

            for (int j = 1; j < surface2.pointCount; j++)
            {
                var pB1 = GetWorldPoint(surface2, j - 1);
                var pB2 = GetWorldPoint(surface2, j);

                var intersection = GetIntersectionPointCoordinates(pA1, pA2, pB1, pB2, out found);

                if (found)
                {
                    return intersection;
                }
            }
        }

        var s1p0 = GetWorldPoint(surface1, 0);
        var s2pn = GetWorldPoint(surface2, surface2.pointCount - 1);

        var s1pn = GetWorldPoint(surface1, surface1.pointCount - 1);
        var s2p0 = GetWorldPoint(surface2, 0);

        if (Vector2.SqrMagnitude(s1p0 - s2pn) <= _edgeOverlapTest * _edgeOverlapTest && !CheckIntersectingCollision(s1p0, s2pn))
        {
            found = true;
            return Vector2.Lerp(s1p0, s2pn, 0.5f);
        }

        if (Vector2.SqrMagnitude(s1p0 - s2p0) <= _edgeOverlapTest * _edgeOverlapTest && !CheckIntersectingCollision(s1p0, s2p0))
        {
            found = true;
            return Vector2.Lerp(s1p0, s2p0, 0.5f);
        }

        if (Vector2.SqrMagnitude(s2p0 - s1pn) <= _edgeOverlapTest * _edgeOverlapTest && !CheckIntersectingCollision(s2p0, s1pn))
        {
            found = true;
            return Vector2.Lerp(s2p0, s1pn, 0.5f);
        }

        if (Vector2.SqrMagnitude(s2pn - s1pn) <= _edgeOverlapTest * _edgeOverlapTest && !CheckIntersectingCollision(s2pn, s1pn))
        {
            found = true;
            return Vector2.Lerp(s2pn, s1pn, 0.5f);
        }

        return Vector2.zero;
    }

    /// <summary>
    /// True only when a non-trigger collider on the OBSTACLE layer lies on the straight line from
    /// start to end.
    /// </summary>
    private bool CheckIntersectingCollision(Vector2 start, Vector2 end)
    {
        var direction = end - start;
        RaycastHit2D hit = Physics2D.Raycast(start, direction.normalized, direction.magnitude, 1 << (int)Layers.Type.OBSTACLE);

        if (hit.collider == null || hit.collider.isTrigger)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Solves A1 + t(A2 - A1) = B1 + mu(B2 - B1). tmp is the 2D cross product of the two
    /// directions; zero means parallel or collinear segments, which count as no crossing. mu must
    /// lie in [0,1] exactly, while the point is checked against A's extent only along A's longer
    /// axis, with a 0.00001 margin. Example: A (0,0)-(2,0) and B (1,-1)-(1,1) give tmp = -4, mu =
    /// 0.5 and point (1,0), inside A's x range, so found.
    /// </summary>
    private Vector2 GetIntersectionPointCoordinates(Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2, out bool found)
    {
        found = false;
        float tmp = (B2.x - B1.x) * (A2.y - A1.y) - (B2.y - B1.y) * (A2.x - A1.x);

        if (tmp == 0)
        {
            // No solution!
            return Vector2.zero;
        }

        float mu = ((A1.x - B1.x) * (A2.y - A1.y) - (A1.y - B1.y) * (A2.x - A1.x)) / tmp;

        if (mu < 0 || mu > 1)
        {
            return Vector2.zero;
        }

        Vector2 intersection = new Vector2(B1.x + (B2.x - B1.x) * mu, B1.y + (B2.y - B1.y) * mu);

        // check that result is within A range
        float epsilon = 0.00001f;
        if (Mathf.Abs(A2.x - A1.x) >= Mathf.Abs(A2.y - A1.y) ?
            intersection.x >= (Mathf.Min(A1.x, A2.x) - epsilon) &&
            intersection.x <= (Mathf.Max(A2.x, A1.x) + epsilon) :
            intersection.y >= (Mathf.Min(A1.y, A2.y) - epsilon) &&
            intersection.y <= (Mathf.Max(A2.y, A1.y) + epsilon))
        {
            found = true;
        }

        // The point comes back even when found is false; GetIntersectionBetweenSurfaces uses it
        // only when found is set.
        return intersection;
    }
}
