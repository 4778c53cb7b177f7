/*
 * Runs a path search for one agent over the shared navigation graph and keeps the resulting path
 * current as surfaces and connections change. StartPathfinding stores the agent and launches the
 * FindNewPath coroutine. That coroutine calls the subclass's Search, expands and thins the
 * waypoints, wraps them in a Path and subscribes to the Changed events of every surface and
 * connection on it. Those change callbacks, and graph regeneration, either re-snap waypoint
 * positions or call InvalidateCurrentPath, which stops running coroutines and searches again.
 * StopPathfinding drops the path and removes the subscriptions, and the searching flag makes the
 * callbacks ignore changes while a search runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BasePathfinder : MonoBehaviour
{
    /// <summary>
    /// Tuning values set in the inspector; waypointMergeRadius is read by SimplifyWaypoints.
    /// </summary>
    public Parameters    _parameters;
    public EditorPreferences _editorPrefs;

    /// <summary>
    /// Invoked at the end of every FindNewPath run, whether or not a path was found.
    /// </summary>
    public ActionDelegate<System.Action>   PathRecomputed = new ActionDelegate<System.Action>();
    /// <summary>
    /// Invoked by InvalidateCurrentPath before the old search is stopped and a new one is started.
    /// </summary>
    public ActionDelegate<System.Action>   PathInvalidated = new ActionDelegate<System.Action>();


    /// <summary>
    /// Set by StartPathfinding and passed to every Search call; FindNewPath reads its surfaces to
    /// accept or retry a search result.
    /// </summary>
    public IAgent                   currentAgent { get; private set; }
    public Path                     currentPath { get; private set; }
    public bool                     navigating { get; private set; }
    /// <summary>
    /// True from the start of FindNewPath until it finishes; both change callbacks return at once
    /// while it is set.
    /// </summary>
    public bool                     searching { get; private set; }
    /// <summary>
    /// Cleared by InvalidateCurrentPath and set again when FindNewPath finishes.
    /// </summary>
    public bool                     pathValid { get; private set; }
    protected NavigationGraph       graph { get { return GameUtil.PathfinderManager.globalNavigationGraph; } }

    /// <summary>
    /// Real seconds the most recent FindNewPath took, measured with Time.realtimeSinceStartup so it
    /// spans every frame the search yielded across.
    /// </summary>
    private float                   lastSearchTime = 0f;

    protected static RaycastHit2D[] _hits = new RaycastHit2D[10];

    /// <summary>
    /// One point of a path: a position on a graph surface, plus the connection that arrives there
    /// and the one that leaves, either of which may be null. The surface is fixed at construction,
    /// but the position can be re-snapped later through the Clip methods.
    /// </summary>
    public class Waypoint
    {
        public Vector3                      position { get; private set; }
        public NavigationGraph.Surface      surface { get; private set; }
        public NavigationGraph.SurfaceConnection    incomingConnection { get; set; }
        public NavigationGraph.SurfaceConnection    outgoingConnection { get; set; }

        public Waypoint(Vector3 position, NavigationGraph.Surface surface, NavigationGraph.SurfaceConnection incoming, NavigationGraph.SurfaceConnection outgoing)
        {
            this.position = position;
            this.surface = surface;
            this.incomingConnection = incoming;
            this.outgoingConnection = outgoing;
        }

        /// <summary>
        /// Moves onto the landing point of the connection that arrives here; the change callback
        /// uses it when that connection reports a change.
        /// </summary>
        public void ClipPositionToIncomingConnection()
        {
            position = incomingConnection.destinationPoint;
        }

        public void ClipPositionToOutgoingConnection()
        {
            position = outgoingConnection.sourcePoint;
        }

        /// <summary>
        /// FindNewPath and UpdateStartWaypoint use this on the first waypoint so the path starts
        /// exactly where the agent is.
        /// </summary>
        public void ClipPositionToAgent(IAgent agent)
        {
            position = agent.CurrentPositionOnGraph();
        }

        public void ClipPositionToAgentDestination(IAgent agent)
        {
            position = agent.CurrentDestinationOnGraph();
        }

        public void ClipPosition(Vector3 position)
        {
            this.position = position;
        }
    }

    /// <summary>
    /// A linked list of waypoints with a cursor that starts before the first waypoint (null).
    /// Forward advances the cursor, and current, previous and next are read around it. distance and
    /// cost are totals computed on construction and after Merge.
    /// </summary>
    public class Path : IEnumerable<Waypoint>
    {
        private LinkedList<Waypoint>        _waypoints;
        private LinkedListNode<Waypoint>    _currentNode;

        public Waypoint current     { get { return _currentNode == null ? null : _currentNode.Value; } }
        public Waypoint previous    { get { return _currentNode == null || _currentNode.Previous == null ? null : _currentNode.Previous.Value; } }
        public Waypoint next        { get { return _currentNode == null || _currentNode.Next == null ? null : _currentNode.Next.Value; } }
        public Waypoint first       { get { return _waypoints.First == null ? null : _waypoints.First.Value; } }
        public Waypoint last        { get { return _waypoints.Last == null ? null : _waypoints.Last.Value; } }

        /// <summary>
        /// True when the cursor is on the last waypoint; for an empty path both are null, so it
        /// also reports true.
        /// </summary>
        public bool     completed { get { return _currentNode == _waypoints.Last; } }
        public float    cost { get; private set; }
        public float    distance { get; private set; }
        public LinkedList<Waypoint> Waypoints { get { return _waypoints; } }

        public Path(IEnumerable<Waypoint> waypoints)
        {
            // The LinkedList constructor copies the sequence, so later changes to the source
            // collection do not reach the path.
            _waypoints = new LinkedList<Waypoint>(waypoints);

            RecomputePathDistance();
        }

        /// <summary>
        /// Puts the cursor back before the first waypoint, so the next Forward lands on the first
        /// one again.
        /// </summary>
        public void Reset()
        {
            _currentNode = null;
        }

        /// <summary>
        /// The first call moves from the null start onto the first waypoint, and each later call
        /// steps one node on. Returns false and leaves the cursor where it is when it is already on
        /// the last waypoint.
        /// </summary>
        public bool Forward()
        {
            if (_currentNode == null)
            {
                _currentNode = _waypoints.First;
                return true;
            }
            else if (_currentNode.Next != null)
            {
                _currentNode = _currentNode.Next;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Steps the cursor one waypoint back and returns false on the first waypoint; it expects
        /// the cursor to be on a waypoint already.
        /// </summary>
        public bool Backward()
        {
            if (_currentNode.Previous != null)
            {
                _currentNode = _currentNode.Previous;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks only what is still ahead. Before the first step, or on the first waypoint, the
        /// whole path is checked. Otherwise the waypoint just left must still have an active
        /// surface, and then the current waypoint and everything after it are checked.
        /// </summary>
        public bool ValidateRemainingPath()
        {
            if (_currentNode == null || _currentNode == _waypoints.First)
            {
                return ValidateFrom(_waypoints.First);
            }
            else
            {
                // Verify the current node's previous node is still active before searching from currentnode
                if (!_currentNode.Previous.Value.surface.isActiveInGraph)
                {
                    return false;
                }

                return ValidateFrom(_currentNode);
            }
        }

        public bool ValidateAll()
        {
            return ValidateFrom(_waypoints.First);
        }

        /// <summary>
        /// Walks from the given node to the end and fails on the first waypoint whose surface, or
        /// whose incoming connection, is no longer active in the graph. Outgoing connections are
        /// not checked, and a null start node counts as valid.
        /// </summary>
        private bool ValidateFrom(LinkedListNode<Waypoint> waypoint)
        {
            for (; waypoint != null; waypoint = waypoint.Next)
            {
                if (!waypoint.Value.surface.isActiveInGraph)
                {
                    return false;
                }

                if (waypoint.Value.incomingConnection != null && !waypoint.Value.incomingConnection.isActiveInGraph)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Straight-line length of the segment that ends at the current waypoint; 0 before the
        /// first step or while on the first waypoint.
        /// </summary>
        public float DistanceBetweenWaypoints()
        {
            if (_currentNode == null || _currentNode.Previous == null)
            {
                return 0f;
            }

            return Vector3.Distance(_currentNode.Previous.Value.position, current.position);
        }

        /// <summary>
        /// Re-snaps the last waypoint to the agent's destination and shifts distance by the change
        /// in straight-line length of the final segment instead of recomputing the whole path; cost
        /// is left unchanged. Example: if the last segment was 3 long and becomes 5, distance grows
        /// by 2.
        /// </summary>
        public void UpdateDestinationWaypoint(IAgent agent)
        {
            float previousDist = 0f;

            if (Waypoints.Count >= 2)
            {
                // Distance between end waypoint and second to last waypoint
                previousDist = Vector3.Distance(Waypoints.Last.Value.position, Waypoints.Last.Previous.Value.position);
            }

            _waypoints.Last.Value.ClipPositionToAgentDestination(agent);

            if (Waypoints.Count >= 2)
            {
                float curDist = Vector3.Distance(Waypoints.Last.Value.position, Waypoints.Last.Previous.Value.position);
                distance += (curDist - previousDist);
            }
        }

        /// <summary>
        /// Same as UpdateDestinationWaypoint, but for the first waypoint, the agent's current
        /// position and the first segment.
        /// </summary>
        public void UpdateStartWaypoint(IAgent agent)
        {
            float previousDist = 0f;

            if (Waypoints.Count >= 2)
            {
                previousDist = Vector3.Distance(Waypoints.First.Value.position, Waypoints.First.Next.Value.position);
            }

            _waypoints.First.Value.ClipPositionToAgent(agent);

            if (Waypoints.Count >= 2)
            {
                float curDist = Vector3.Distance(Waypoints.First.Value.position, Waypoints.First.Next.Value.position);
                distance += (curDist - previousDist);
            }
        }

        /// <summary>
        /// Splices another path onto this one at a shared point. With this path A B C (cursor on B)
        /// and otherPath X B' Y Z, where B' lies within 0.01 of B, everything after B is dropped
        /// and Y Z are appended, giving A B Y Z. The cursor stays on B, the appended waypoint
        /// objects are the same instances as in otherPath, and distance and cost are recomputed.
        /// Returns false and changes nothing when no match is found.
        /// </summary>
        public bool Merge(Path otherPath)
        {
            var pair = FindMergePair(otherPath);

            if (pair.Item1 != null && pair.Item2 != null)
            {
                while (Waypoints.Last != pair.Item1)
                {
                    Waypoints.RemoveLast();
                }

                for (var node = pair.Item2.Next; node != null; node = node.Next)
                {
                    Waypoints.AddLast(node.Value);
                }

                RecomputePathDistance();

                return true;
            }

            return false;
        }

        private (LinkedListNode<Waypoint>, LinkedListNode<Waypoint>) FindMergePair(Path otherPath)
        {
            // Only this path's cursor waypoint is matched, or the first waypoint before any step.
            // The other path is scanned from its last waypoint backwards, so the match nearest its
            // end wins.
            LinkedListNode<Waypoint> node = _currentNode ?? Waypoints.First;

            for (LinkedListNode<Waypoint> otherNode = otherPath.Waypoints.Last; otherNode != null; otherNode = otherNode.Previous)
            {
                // A squared distance under 0.0001 means the two points are within 0.01 units of
                // each other.
                if ((node.Value.position - otherNode.Value.position).sqrMagnitude < 0.0001f)
                {
                    return (node, otherNode);
                }
            }

            return (null, null);
        }

        /// <summary>
        /// Adds up each segment between consecutive waypoints. When the arriving waypoint has an
        /// incoming connection, the segment counts as surface traversal from the previous position
        /// to the connection's source point, plus the connection's own Distance or Cost. Otherwise
        /// it counts as surface traversal straight to the waypoint's position. An empty or
        /// one-waypoint path leaves both totals at 0, because First equals Last.
        /// </summary>
        private void RecomputePathDistance()
        {
            distance = 0f;
            cost = 0f;

            LinkedListNode<Waypoint> node = _waypoints.First;

            while (node != _waypoints.Last)
            {
                node = node.Next;

                if (node.Value.incomingConnection != null) 
                {
                    distance += node.Previous.Value.surface.TraversalCost(node.Previous.Value.position, node.Value.incomingConnection.sourcePoint) + node.Value.incomingConnection.Distance();
                    cost += node.Previous.Value.surface.TraversalCost(node.Previous.Value.position, node.Value.incomingConnection.sourcePoint) + node.Value.incomingConnection.Cost();
                }
                else
                {
                    distance += node.Previous.Value.surface.TraversalCost(node.Previous.Value.position, node.Value.position);
                    cost += node.Previous.Value.surface.TraversalCost(node.Previous.Value.position, node.Value.position);
                }
            }
        }

        public IEnumerator<Waypoint> GetEnumerator()
        {
            return _waypoints.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _waypoints.GetEnumerator();
        }

        /// <summary>
        /// Prints each waypoint's x and y. Those before the cursor are wrapped in x, the cursor in
        /// asterisks and the rest left bare, joined by arrows. Before the first step no waypoint
        /// equals current, so every waypoint is marked with x.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();

            bool aheadOfCurrent = true;

            foreach (Waypoint waypoint in this)
            {
                string waypointStr = string.Format("({0}, {1})", waypoint.position.x, waypoint.position.y);

                if (waypoint == current)
                {
                    str.Append("*" + waypointStr + "*");
                    aheadOfCurrent = false;
                }
                else if (aheadOfCurrent)
                {
                    str.Append("x" + waypointStr + "x");
                }
                else
                {
                    str.Append(waypointStr);
                }

                if (waypoint != last)
                {
                    str.Append("  =>  ");
                }
            }

            return str.ToString();
        }
    }

    [System.Serializable]
    public class Parameters
    {
        /// <summary>
        /// The maximum number of pathfinding iterations that will execute per frame
        /// </summary>
        public int      maxIterationsPerFrame = 5;

        /// <summary>
        /// Two adjancent waypoints within this distance of each other should be merged into one
        /// </summary>
        public float    waypointMergeRadius = 0.5f;
    }

    [System.Serializable]
    public class EditorPreferences
    {
        public bool     hidePathInformationWindow = false;
        public Color    pathColor = Color.white;
        public Color    pathInvalidatedColor = Color.red;
    }

    /// <summary>
    /// What the pathfinder needs from the moving object: its position and surface, its destination
    /// and that destination's surface, and a filter over surface connections. FindNewPath compares
    /// both surfaces with the ends of each search result.
    /// </summary>
    public interface IAgent
    {
        Vector3                         CurrentPositionOnGraph();
        Vector3                         CurrentDestinationOnGraph();
        NavigationGraph.Surface                 CurrentSurface();
        NavigationGraph.Surface                 CurrentDestinationSurface();
        IFilterer<NavigationGraph.SurfaceConnection>    SurfaceConnectionFilter();
    }

    /// <summary>
    /// Subscribes to graph regeneration, which leads to InvalidateCurrentPath, then starts the
    /// first search for the given agent.
    /// </summary>
    public void StartPathfinding(IAgent agent)
    {
        GameUtil.PathfinderManager.globalNavigationGraph.GraphRegenerated += GraphRegeneratedCallback;

        currentAgent = agent;
        navigating = true;
        StartCoroutine(FindNewPath());
    }

    /// <summary>
    /// Starts another search coroutine without stopping one that may already be running.
    /// </summary>
    public void UpdatePathfinding()
    {
        StartCoroutine(FindNewPath());
    }

    /// <summary>
    /// Ends any running search and removes the handlers FindNewPath added to the current path's
    /// surfaces and connections before dropping the path.
    /// </summary>
    public void StopPathfinding()
    {
        StopAllCoroutines();
        searching = false;
        navigating = false;

        if (currentPath != null)
        {
            foreach (Waypoint waypoint in currentPath)
            {
                if (waypoint.incomingConnection != null)
                {
                    waypoint.incomingConnection.Changed -= SurfaceConnectionChangedCallback;
                }

                if (waypoint.outgoingConnection != null)
                {
                    waypoint.outgoingConnection.Changed -= SurfaceConnectionChangedCallback;
                }

                waypoint.surface.Changed -= SurfaceChangedCallback;
            }
        }
        currentPath = null;

        GameUtil.PathfinderManager.globalNavigationGraph.GraphRegenerated -= GraphRegeneratedCallback;
    }

    /// <summary>
    /// Implemented by subclasses: fills outWaypoints with the raw path for the agent, possibly
    /// across several frames, and leaves it empty when no path exists. FindNewPath clears the list
    /// before each call.
    /// </summary>
    protected abstract IEnumerator Search(IAgent agent, List<Waypoint> outWaypoints);

    /// <summary>
    /// Inserts a take-off waypoint before every waypoint whose incoming connection starts and ends
    /// at different points. Example: A then B, where B arrives through connection c from point s to
    /// point d, becomes A, S, B. S sits at s on c's source surface and has c as its outgoing
    /// connection. The loop never revisits an inserted node, because the node is added before the
    /// current one.
    /// </summary>
    protected virtual void ProcessWaypoints(List<Waypoint> waypoints)
    {
        var temp = new LinkedList<Waypoint>(waypoints);

        for (var node = temp.First; node != null; node = node.Next)
        {
            if (node.Value.incomingConnection != null && node.Value.incomingConnection.destinationPoint != node.Value.incomingConnection.sourcePoint)
            {
                Waypoint sourceWaypoint = new Waypoint(node.Value.incomingConnection.sourcePoint, node.Value.incomingConnection.source, null, node.Value.incomingConnection);
                temp.AddBefore(node, sourceWaypoint);
            }
        }

        waypoints.Clear();
        waypoints.AddRange(temp);
    }

    /// <summary>
    /// Drops a waypoint when the one after it lies within waypointMergeRadius in x and y, unless
    /// the dropped one was reached through a non-Command connection. Example: with radius 0.5,
    /// waypoints at (0,0), (0.3,0) and (4,0) lose the one at (0,0) if it has no incoming
    /// connection. The last waypoint is never dropped because the checked node needs a next one,
    /// but the first one can be.
    /// </summary>
    protected virtual void SimplifyWaypoints(List<Waypoint> waypoints)
    {
        var temp = new LinkedList<Waypoint>(waypoints);

        for (var node = temp.First; node != null; node = node.Next)
        {
            if (node.Previous != null && Vector2.Distance(node.Value.position, node.Previous.Value.position) < _parameters.waypointMergeRadius && node.Next != null)
            {
                // Do not merge this waypoint if the previous waypoint has a connection that causes locomotion movement (e.g. don't delete a jump because the next waypoint is close)
                if (node.Previous.Value.incomingConnection == null || node.Previous.Value.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Command)
                {
                    temp.Remove(node.Previous);
                }
            }
        }

        waypoints.Clear();
        waypoints.AddRange(temp);
    }

    /// <summary>
    /// One full search cycle as a coroutine. It drops the old path's event handlers and repeats
    /// Search until the result starts on the agent's current surface and ends on its destination
    /// surface, then builds and subscribes the new path. The outer loop searches again when any
    /// surface or connection on the new path has already gone inactive.
    /// </summary>
    private IEnumerator FindNewPath()
    {
        float searchStartTime = Time.realtimeSinceStartup;
        searching = true;

        do
        {
            // Unsubscribe to connection changed events
            if (currentPath != null)
            {
                foreach (Waypoint waypoint in currentPath)
                {
                    if (waypoint.incomingConnection != null)
                    {
                        waypoint.incomingConnection.Changed -= SurfaceConnectionChangedCallback;
                    }

                    if (waypoint.outgoingConnection != null)
                    {
                        waypoint.outgoingConnection.Changed -= SurfaceConnectionChangedCallback;
                    }

                    waypoint.surface.Changed -= SurfaceChangedCallback;
                }
            }

            bool pathUpToDate = false;
            List<Waypoint> waypoints = new List<Waypoint>();

            while (!pathUpToDate)
            {
                waypoints.Clear();
                // The agent's surfaces are read only after the search finishes, so a result whose
                // ends no longer match them is discarded and searched again.
                yield return StartCoroutine(Search(currentAgent, waypoints));

                // An empty result or a null agent surface ends the retry loop; waypoints already
                // found in the null-surface case are kept, but their ends are not snapped to the
                // agent.
                if (waypoints.Count == 0)
                {
                    break;
                }

                NavigationGraph.Surface currentSurface = currentAgent.CurrentSurface();

                if (currentSurface == null)
                {
                    break;
                }

                NavigationGraph.Surface destinationSurface = currentAgent.CurrentDestinationSurface();

                if (destinationSurface == null)
                {
                    break;
                }

                // Is our generated path still valid?
                if (currentSurface == waypoints[0].surface && destinationSurface == waypoints[waypoints.Count - 1].surface)
                {
                    // Update waypoints
                    pathUpToDate = true;

                    // The search result only has to share the agent's surfaces, so its ends are
                    // snapped to the agent's exact position and destination here.
                    waypoints[0].ClipPositionToAgent(currentAgent);
                    waypoints[waypoints.Count - 1].ClipPositionToAgentDestination(currentAgent);
                }
            }

            if (waypoints.Count == 0)
            {
                currentPath = null;
            }
            else
            {
                // Take-off points are added before thinning, so SimplifyWaypoints also considers
                // them.
                ProcessWaypoints(waypoints);
                SimplifyWaypoints(waypoints);

                // Every surface and connection on the new path is subscribed so later changes
                // reach the callbacks; the next FindNewPath or StopPathfinding removes these
                // handlers.
                currentPath = new Path(waypoints);

                // Subscribe to connection changed events
                foreach (Waypoint waypoint in currentPath)
                {
                    if (waypoint.incomingConnection != null)
                    {
                        waypoint.incomingConnection.Changed += SurfaceConnectionChangedCallback;
                    }

                    if (waypoint.outgoingConnection != null)
                    {
                        waypoint.outgoingConnection.Changed += SurfaceConnectionChangedCallback;
                    }

                    waypoint.surface.Changed += SurfaceChangedCallback;
                }
            }

        } while (currentPath != null && !currentPath.ValidateAll());

        // Reached whether or not a path was found; currentPath is null when none was.
        pathValid = true;
        searching = false;
        PathRecomputed.Invoke();

        lastSearchTime = Time.realtimeSinceStartup - searchStartTime;
    }

    /// <summary>
    /// Ignored during a search. If the changed connection went inactive and the path ahead no
    /// longer validates, a new search starts. After that, any waypoint holding both an incoming and
    /// an outgoing connection also triggers invalidation. Otherwise waypoints that use this
    /// connection move onto its current source or destination point.
    /// </summary>
    private void SurfaceConnectionChangedCallback(NavigationGraph.SurfaceConnection connection)
    {
        if (searching)
        {
            return;
        }

        // If the connection is no longer globally active and our path takes a deactivated direction, we need to invalidate it.
        if (currentPath != null && !connection.isActiveInGraph && !currentPath.ValidateRemainingPath())
        {
            InvalidateCurrentPath();
        }

        if (currentPath != null)
        {
            foreach (Waypoint waypoint in currentPath)
            {
                if (waypoint.incomingConnection != null && waypoint.outgoingConnection != null)
                {
                    InvalidateCurrentPath();
                    return;
                }

                if (waypoint.incomingConnection != null && waypoint.incomingConnection == connection)
                {
                    waypoint.ClipPositionToIncomingConnection();
                }
                else if (waypoint.outgoingConnection != null && waypoint.outgoingConnection == connection)
                {
                    waypoint.ClipPositionToOutgoingConnection();
                }
            }
        }
    }

    /// <summary>
    /// Ignored during a search; starts a new search when the surface went inactive and the path
    /// ahead no longer validates.
    /// </summary>
    private void SurfaceChangedCallback(NavigationGraph.Surface surface)
    {
        if (searching)
        {
            return;
        }

        if (currentPath != null && !surface.isActiveInGraph && !currentPath.ValidateRemainingPath())
        {
            InvalidateCurrentPath();
        }
    }

    /// <summary>
    /// Casts a 1x1 box straight down for up to 10000 units on the ground layer and checks whether
    /// the first collider hit is the given edge collider. A hit on a collider of another type casts
    /// to null and does not match a non-null surface.
    /// </summary>
    public bool IsObjectOnSurface(GameObject obj, EdgeCollider2D surface)
    {
        RaycastHit2D col = Physics2D.BoxCast(obj.transform.position, Vector2.one * 1f, 0f, Vector2.down, 10000f, GameUtil.layerGround);
        EdgeCollider2D edge = col.collider as EdgeCollider2D;

        if (surface == edge)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Marks the path invalid, notifies listeners and restarts the search; StopAllCoroutines also
    /// ends a search already in progress, so only the new one runs.
    /// </summary>
    public void InvalidateCurrentPath()
    {
        pathValid = false;
        PathInvalidated.Invoke();
        StopAllCoroutines();
        StartCoroutine(FindNewPath());
    }

    private void GraphRegeneratedCallback(NavigationGraph graph)
    {
        InvalidateCurrentPath();
    }

    /// <summary>
    /// Unity calls this when the component is disabled; pathfinding stops and the regeneration
    /// handler is removed.
    /// </summary>
    private void OnDisable()
    {
        StopPathfinding();
        GameUtil.PathfinderManager.globalNavigationGraph.GraphRegenerated -= GraphRegeneratedCallback;
    }

    public void DrawSceneGUI()
    {
    }

    private void DrawWindow(int winId)
    {
    }
}
