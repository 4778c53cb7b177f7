/*
 * Builds and keeps a directed navigation graph for 2D platform movement. Each EdgeCollider2D on
 * the navigation layer becomes a Surface key, mapped to the set of SurfaceConnections that leave
 * it. MarkDirty only sets a flag, and LateUpdate consumes it, so any number of marks in one frame
 * lead to a single rebuild. A rebuild gathers surfaces first, then physical connections where
 * edges cross or touch, then connections supplied by IExternalSurfaceConnection components, and
 * optionally paired down/up jump connections found by raycasts, before GraphRegenerated fires.
 * Surfaces and connections share Changed events, so a connection re-checks whether its endpoints
 * still touch its surfaces. In dev mode a GL line overlay draws the graph after the screen camera
 * renders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

using static GameUtil;

public class NavigationGraph : MonoBehaviour
{
    /// <summary>
    /// Fired last in RegenerateGraph, after every connection (jump ones included) has been added,
    /// so listeners see the finished graph.
    /// </summary>
    public ActionDelegate<System.Action<NavigationGraph>> GraphRegenerated = new ActionDelegate<System.Action<NavigationGraph>>();

    public Parameters _parameters;
    public EditorPreferences _editorPrefs;

    /// <summary>
    /// A key mapped to null means the surface exists but has no outgoing connections yet;
    /// AddConnection allocates the set lazily. Each set holds only connections whose source is the
    /// key, so incoming connections are found under other keys.
    /// </summary>
    private Dictionary<Surface, HashSet<SurfaceConnection>> _graph = new Dictionary<Surface, HashSet<SurfaceConnection>>();

    /// <summary>
    /// Starts true so the first LateUpdate builds the graph without anyone calling MarkDirty.
    /// </summary>
    private bool _isDirty = true;

    /// <summary>
    /// Shared fixed buffers for the NonAlloc physics queries; Unity fills at most their length, so
    /// a query with more than 10 hits keeps only 10.
    /// </summary>
    private Collider2D[] _overlappingColliders = new Collider2D[10];
    private RaycastHit2D[] _hitBuffer = new RaycastHit2D[10];

    private Material _debugMaterial;

    private Texture2D _lineTexture;
    private Texture2D _labelTexture;

    /// <summary>
    /// Running in LateUpdate means marks set during any script's Update in the same frame are
    /// picked up by this frame's rebuild.
    /// </summary>
    private void LateUpdate()
    {
        if (_isDirty)
        {
            RegenerateGraph();
            _isDirty = false;
        }
    }

    public void MarkDirty()
    {
        this._isDirty = true;
    }

    /// <summary>
    /// Linear search over all keys comparing the stored collider, returning null when no surface
    /// wraps it. AutoGenerateVerticalJumpNodes calls it once per accepted downward hit.
    /// </summary>
    public Surface GetSurfaceFromCollider(Collider2D collider)
    {
        if (collider is null) return null;

        return this._graph.Keys.FirstOrDefault(surf => surf.collider == collider);
    }

    /// <summary>
    /// Copies the set into a new list before filtering, so the filterer may remove items without
    /// touching the graph. An unknown surface or one with no outgoing connections yields an empty
    /// list, never null.
    /// </summary>
    public List<SurfaceConnection> GetConnectionsFor(Surface surface, IFilterer<SurfaceConnection> connectionFilterer = null)
    {
        List<SurfaceConnection> neighbours = new List<SurfaceConnection>();

        if (!this._graph.ContainsKey(surface))
            return neighbours;

        if (this._graph[surface] == null)
            return neighbours;

        neighbours.AddRange(this._graph[surface]);

        if (connectionFilterer != null)
            connectionFilterer.Filter(neighbours);

        return neighbours;
    }

    /// <summary>
    /// Hands back the graph's own set without copying, so it reflects later changes and must not be
    /// enumerated across a rebuild. Unlike GetConnectionsFor, it returns null rather than an empty
    /// sequence for unknown or connectionless surfaces.
    /// </summary>
    public IEnumerable<SurfaceConnection> GetRawConnectionsForNonAlloc(Surface surface)
    {
        if (!this._graph.ContainsKey(surface))
            return null;

        if (this._graph[surface] == null)
            return null;

        return this._graph[surface];
    }

    public virtual void Clear()
    {
        this._graph.Clear();
    }

    /// <summary>
    /// Order matters: surfaces become keys before any connection is made, so external connection
    /// providers and the jump pass (which walks _graph.Keys and calls GetSurfaceFromCollider) can
    /// find them.
    /// </summary>
    public virtual void RegenerateGraph()
    {
        this.Clear();

        List<Surface> surfaces = FindAndGenerateSurfaces();

        foreach (Surface surface in surfaces)
        {
            this.AddSurface(surface);
        }

        List<SurfaceConnection> physicalConnections = FindAndGeneratePhysicalConnectionsFor(surfaces);

        foreach (SurfaceConnection connection in physicalConnections)
        {
            this.AddConnection(connection);
        }

        // External providers run after physical connections exist; any surface they reference that
        // is not yet a key is added by AddConnection.
        List<SurfaceConnection> externalConnections = FindExternalConnectionsFor(surfaces);

        foreach (SurfaceConnection connection in externalConnections)
        {
            this.AddConnection(connection);
        }

        // The jump pass comes last because it iterates _graph.Keys, which by now also includes
        // surfaces introduced only by external connections.
        if (_parameters.generateVerticalJumpNodes)
        {
            AutoGenerateVerticalJumpNodes();
        }

        GraphRegenerated.Invoke(this);
    }

    /// <summary>
    /// Both endpoints are registered as keys, so a surface that only receives connections still
    /// appears in the graph. SurfaceConnection does not override equality, so the HashSet drops
    /// only the very same instance added twice, not two equal-looking connections.
    /// </summary>
    protected void AddConnection(SurfaceConnection connection)
    {
        AddSurface(connection.source);
        AddSurface(connection.destination);

        if (this._graph[connection.source] == null)
        {
            this._graph[connection.source] = new HashSet<SurfaceConnection>();
        }

        this._graph[connection.source].Add(connection);
    }

    /// <summary>
    /// Touches only the source's outgoing set; both surfaces stay in the graph even if this was
    /// their last connection.
    /// </summary>
    protected void RemoveConnection(SurfaceConnection connection)
    {
        if (this._graph.ContainsKey(connection.source) && this._graph[connection.source] != null)
        {
            this._graph[connection.source].Remove(connection);
        }
    }

    protected void AddSurface(Surface surface)
    {
        if (!this._graph.ContainsKey(surface))
        {
            this._graph.Add(surface, null);
        }
    }

    /// <summary>
    /// Besides dropping the key and its outgoing set, scans every other set so no connection is
    /// left pointing at the removed surface.
    /// </summary>
    protected void RemoveSurface(Surface surface)
    {
        if (!this._graph.ContainsKey(surface))
            return;

        this._graph.Remove(surface);

        foreach (HashSet<SurfaceConnection> connections in this._graph.Values)
        {
            if (connections == null)
                continue;

            connections.RemoveWhere(connection => connection.destination == surface);
        }
    }

    /// <summary>
    /// Same as RemoveSurface for a batch; keys are removed first, then each remaining set drops
    /// connections whose destination is in the list, using a linear Contains per connection.
    /// </summary>
    protected void RemoveSurfaces(List<Surface> surfaces)
    {
        foreach (Surface surface in surfaces)
        {
            if (this._graph.ContainsKey(surface))
                this._graph.Remove(surface);
        }

        foreach (HashSet<SurfaceConnection> connections in this._graph.Values)
        {
            if (connections == null)
                continue;

            connections.RemoveWhere(connection => surfaces.Contains(connection.destination));
        }
    }

    /// <summary>
    /// FindObjectsOfType skips inactive objects, so colliders on disabled objects never become
    /// surfaces. The modifier callback runs during a rebuild right after its surface is built, when
    /// the graph has just been cleared and no surface has been added yet.
    /// </summary>
    protected List<Surface> FindAndGenerateSurfaces()
    {
        EdgeCollider2D[] colliders = GameObject.FindObjectsOfType<EdgeCollider2D>();

        List<Surface> surfaces = new List<Surface>();

        foreach (EdgeCollider2D collider in colliders)
        {
            if (collider.gameObject.layer == (int)this._parameters.navigationLayer)
            {
                Surface surface = new Surface(collider);

                surfaces.Add(surface);

                ISurfaceModifier modifier = collider.GetComponent<ISurfaceModifier>();

                if (modifier != null)
                    modifier.SurfaceGeneratedCallback(this, surface);
            }
        }

        return surfaces;
    }

    /// <summary>
    /// For every near-horizontal segment of every surface, spaces candidate points evenly around
    /// the segment's midpoint, casts straight down from each, and pairs the point with the surface
    /// below as two opposite Jump connections. Connections are collected and added only after the
    /// loops because AddConnection can add keys to _graph, which the .NET dictionary rejects while
    /// its Keys are being enumerated.
    /// </summary>
    public virtual void AutoGenerateVerticalJumpNodes()
    {
        List<SurfaceConnection> generatedConnections = new List<SurfaceConnection>();

        foreach (Surface queriedSurface in this._graph.Keys)
        {
            for (int i = 1; i < queriedSurface.collider.pointCount; i++)
            {
                Vector3 start = queriedSurface.ColliderWorldPoints[i - 1];
                Vector3 end = queriedSurface.ColliderWorldPoints[i];

                Vector3 segment = end - start;

                // Vector2.Angle gives 0 to 180 degrees, so folding anything above 90 makes the
                // slope test independent of segment direction: a segment at 170 degrees counts as
                // a 10 degree slope.
                float angle = Vector2.Angle(Vector2.right, segment);

                if (angle > 90)
                {
                    angle = 180 - angle;
                }

                if (angle <= this._parameters.horizontalSurfaceMaxSlope)
                {
                    float length = segment.magnitude;

                    //need to ensure min horizontal offset applies to all edges including first and last
                    if (2 * this._parameters.minHorizontalSurfaceOffset < length)
                    {
                        length -= 2 * this._parameters.minHorizontalSurfaceOffset;
                    }

                    // Worked example with defaults (offset 1, separation 3.5) on a 10-unit
                    // segment: length becomes 8, floor(8 / 3.5) + 1 = 3 nodes, their span is 7, so
                    // nodes sit at -3.5, 0 and +3.5 from the midpoint, 1.5 units from each end. A
                    // segment of 2 units or less keeps its full length and still gets one node at
                    // its midpoint.
                    int optimalNumberOfNodes = Mathf.FloorToInt(length / this._parameters.verticalJumpNodeSeperation) + 1;

                    // need to know width of distance covered by nodes
                    float widthOfNodes = (optimalNumberOfNodes - 1) * this._parameters.verticalJumpNodeSeperation;

                    // Start lower node so it is to the left of the center point
                    Vector3 firstNode = Vector3.Lerp(start, end, 0.5f) - (segment.normalized * widthOfNodes / 2);

                    // Used to get subsequent node positions
                    Vector3 perNodeChange = segment.normalized * this._parameters.verticalJumpNodeSeperation;

                    for (int j = 0; j < optimalNumberOfNodes; j++)
                    {
                        Vector3 pointA = firstNode + perNodeChange * j;

                        // cull nodes that are outside of level bounds
                        RaycastHit2D outOfBoundsCheckHit = Physics2D.Raycast(pointA, Vector2.down, this._parameters.maxLevelBoundDistance, 1 << 12);
                        // Points whose short downward cast against the fixed layer mask finds
                        // nothing within maxLevelBoundDistance are dropped before any further
                        // work.
                        if (outOfBoundsCheckHit.collider == null)
                            continue;

                        // The queried surface's object is moved to the Ignore Raycast layer so the
                        // downward cast starting on it does not report the surface itself; the
                        // layer is restored right after the hit loop, and nothing between the swap
                        // and the restore leaves the node early.
                        int ign = LayerMask.NameToLayer("Ignore Raycast");
                        int initialLayer = queriedSurface.collider.gameObject.layer;
                        queriedSurface.collider.gameObject.layer = ign;
                        RaycastHit2D raycastHit = new RaycastHit2D();
                        // The cast reaches only as far as the upper end of
                        // verticalJumpHeightRange; the first usable hit in buffer order becomes
                        // the landing point.
                        int hitCount = Physics2D.RaycastNonAlloc(pointA, Vector2.down, this._hitBuffer, this._parameters.verticalJumpHeightRange.end, 1 << (int)this._parameters.navigationLayer);
                        for (int colliderIndex = 0; colliderIndex < hitCount; colliderIndex++)
                        {
                            RaycastHit2D hitResult = this._hitBuffer[colliderIndex];

                            if (hitResult.collider == null) continue;

                            EdgeCollider2D hitEdge = hitResult.collider as EdgeCollider2D;
                            // Two-point edges whose local direction is within about 18 degrees of
                            // vertical (|dot with up| above 0.95) are treated as walls and passed
                            // over so the cast keeps looking below them. The test uses local
                            // points, so the collider's rotation is not taken into account.
                            if (hitEdge != null && hitEdge.pointCount == 2 && Mathf.Abs(Vector2.Dot((hitEdge.points[1] - hitEdge.points[0]).normalized, Vector2.up)) > 0.95f) continue;

                            raycastHit = hitResult;
                            break;
                        }

                        queriedSurface.collider.gameObject.layer = initialLayer;

                        // No usable hit, or a hit nearer than the lower end of the height range
                        // (1.5 by default), means no jump from this point.
                        if (raycastHit.collider == null) continue;
                        if (pointA.y - raycastHit.point.y < this._parameters.verticalJumpHeightRange.start)
                            continue;

                        // Null when the hit collider is on the navigation layer but is not a key
                        // in the graph; such hits add nothing.
                        Surface connectedSurface = this.GetSurfaceFromCollider(raycastHit.collider);

                        if (connectedSurface != null)
                        {
                            Vector2 cullingBoxCenter = Vector2.Lerp(pointA, raycastHit.point, 0.5f);
                            // The box spans the full jump gap minus cullVerticalOffset at both
                            // ends and cullRange on each side: a 10-unit gap with the default
                            // offset of 2.5 gives a box 5 units tall and 2 wide.
                            Vector2 cullingBoxSize = new Vector2(this._parameters.cullRange * 2, pointA.y - raycastHit.point.y - this._parameters.cullVerticalOffset * 2);

                            // Fail safe against very small regions
                            if (cullingBoxSize.y <= 0)
                                cullingBoxSize.y = 0.01f;

                            // Don't add a jump node if an obstruction (such as a ladder) is present
                            if (Physics2D.OverlapBox(cullingBoxCenter, cullingBoxSize, 0, this._parameters.cullingLayers) != null) continue;

                            // Left and right ends are picked by comparing only the first and last
                            // world points by x; interior vertices are not considered.
                            Vector2 connectedSurfaceLeftMostPoint = (connectedSurface.ColliderWorldPoints.First().x <= connectedSurface.ColliderWorldPoints.Last().x) ? connectedSurface.ColliderWorldPoints.First() : connectedSurface.ColliderWorldPoints.Last();
                            Vector2 connectedSurfaceRightMostPoint = (connectedSurface.ColliderWorldPoints.First().x <= connectedSurface.ColliderWorldPoints.Last().x) ? connectedSurface.ColliderWorldPoints.Last() : connectedSurface.ColliderWorldPoints.First();

                            // The landing point must be strictly more than
                            // minHorizontalSurfaceOffset in from both ends of the lower surface,
                            // so drops onto its very edges are skipped.
                            if (connectedSurfaceLeftMostPoint.x + this._parameters.minHorizontalSurfaceOffset >= raycastHit.point.x || connectedSurfaceRightMostPoint.x - this._parameters.minHorizontalSurfaceOffset <= raycastHit.point.x)
                                continue;

                            // Downward leg: from the upper surface's node to the landing point,
                            // with a down input direction.
                            SurfaceConnection connectionA = new SurfaceConnection(SurfaceConnection.Type.Jump, queriedSurface, connectedSurface);
                            connectionA.sourcePoint = pointA;
                            connectionA.destinationPoint = raycastHit.point;
                            connectionA.inputDirection = new Vector2(0, -1);

                            generatedConnections.Add(connectionA);

                            // Upward leg back up the same vertical line, from the landing point to
                            // the upper node, with an up input direction.
                            SurfaceConnection connectionB = new SurfaceConnection(SurfaceConnection.Type.Jump, connectedSurface, queriedSurface);
                            connectionB.sourcePoint = raycastHit.point;
                            connectionB.destinationPoint = pointA;
                            connectionB.inputDirection = new Vector2(0, 1);

                            generatedConnections.Add(connectionB);
                        }
                    }
                }
            }
        }

        foreach (SurfaceConnection connection in generatedConnections)
        {
            this.AddConnection(connection);
        }
    }

    /// <summary>
    /// Builds one Physical connection per intersection reported for each surface. Because every
    /// surface is queried in turn, a crossing between A and B normally yields both A to B and B to
    /// A. Source and destination share the intersection point, and the proximity is widened to
    /// physicalOverlapThreshold so endpoint status is re-evaluated with that radius.
    /// </summary>
    protected List<SurfaceConnection> FindAndGeneratePhysicalConnectionsFor(IEnumerable<Surface> surfaces)
    {
        List<SurfaceConnection> connections = new List<SurfaceConnection>();

        foreach (Surface queriedSurface in surfaces)
        {
            foreach (Intersection intersection in this.FindIntersectionsFor(queriedSurface))
            {
                // Intersections with colliders that are not among the passed surfaces are ignored.
                Surface intersectingSurface = surfaces.FirstOrDefault(surf => surf.collider == intersection.intersectingCollider);

                if (intersectingSurface == null)
                    continue;

                SurfaceConnection connection = new SurfaceConnection(SurfaceConnection.Type.Physical, queriedSurface, intersectingSurface);
                connection.sourcePoint = intersection.point;
                connection.destinationPoint = intersection.point;
                connection.connectionProximity = this._parameters.physicalOverlapThreshold;

                connections.Add(connection);
            }
        }

        return connections;
    }

    protected List<SurfaceConnection> FindExternalConnectionsFor(IEnumerable<Surface> surfaces)
    {
        List<SurfaceConnection> connections = new List<SurfaceConnection>();

        // Scans every active MonoBehaviour in the scene on each rebuild; a provider returning null
        // contributes nothing.
        foreach (IExternalSurfaceConnection externalSurfaceConnection in GameObject.FindObjectsOfType<MonoBehaviour>().OfType<IExternalSurfaceConnection>())
        {
            SurfaceConnection connection = externalSurfaceConnection.RegenerateConnection(this);

            if (connection != null)
            {
                connections.Add(connection);
            }
        }

        return connections;
    }

    protected List<Intersection> FindIntersectionsFor(Surface surface)
    {
        List<Intersection> intersections = new List<Intersection>();

        // The search box is the collider's axis-aligned bounds grown by physicalOverlapThreshold
        // on every side, limited to the navigation layer and to the first 10 colliders found.
        int overlappedColliders = Physics2D.OverlapBoxNonAlloc(
            surface.collider.bounds.center,
            surface.collider.bounds.size + this._parameters.physicalOverlapThreshold * 2f * Vector3.one,
            0f,
            this._overlappingColliders,
            1 << (int)this._parameters.navigationLayer);

                for ( int candidateIndex = 0; candidateIndex < overlappedColliders; candidateIndex++ )
        {
            //skip self collisions
            EdgeCollider2D queriedEdge = this._overlappingColliders[candidateIndex] as EdgeCollider2D;
            if (queriedEdge != null && this._overlappingColliders[candidateIndex] != surface.collider)
            {
                // At most one intersection is recorded per neighbouring collider, since
                // IntersectEdges stops at its first success.
                if (IntersectEdges(surface.collider, queriedEdge, out Intersection intersection))
                    intersections.Add(intersection);
            }
        }
        return intersections;
    }

    /// <summary>
    /// Two passes. First, every pair of segments that are not close to parallel is tested for a
    /// true crossing, and the first one found is returned. Otherwise the second pass reduces each
    /// edge to the chord between its first and last point and checks whether any chord end lies
    /// within physicalOverlapThreshold of the other chord. The second pass always fills
    /// intersection with overlapped set, even when it returns false, so callers rely only on the
    /// return value.
    /// </summary>
    private bool IntersectEdges(EdgeCollider2D queriedEdge, EdgeCollider2D intersectingEdge, out Intersection intersection)
    {
        intersection = new Intersection();

        //check intersections
        for (int queriedPointIndex = 1; queriedPointIndex < queriedEdge.pointCount; queriedPointIndex++)
        {
            Vector2 queriedA = queriedEdge.transform.TransformPoint(queriedEdge.points[queriedPointIndex-1] + queriedEdge.offset);
            Vector2 queriedB = queriedEdge.transform.TransformPoint(queriedEdge.points[queriedPointIndex] + queriedEdge.offset);

            for (int intersectingPointIndex = 1; intersectingPointIndex < intersectingEdge.pointCount; intersectingPointIndex++)
            {
                Vector2 intersectingA = intersectingEdge.transform.TransformPoint(intersectingEdge.points[intersectingPointIndex-1] + intersectingEdge.offset);
                Vector2 intersectingB = intersectingEdge.transform.TransformPoint(intersectingEdge.points[intersectingPointIndex] + intersectingEdge.offset);

                // check if the segments are colinear
                Vector2 queriedAGradient = queriedB -  queriedA;
                Vector2 queriedANormalized = queriedAGradient.normalized;

                Vector2 intersectingBGradient = intersectingB - intersectingA;
                Vector2 intersectingBNormalized = intersectingBGradient.normalized;

                // With the default 0.9, segments within about 26 degrees of parallel or
                // antiparallel skip the crossing test and are left to the overlap pass.
                if ( Mathf.Abs( Vector2.Dot( queriedANormalized, intersectingBNormalized ) ) >= this._parameters.intersectionMaxColinearityCoefficient )
                    continue;

                if (IntersectLines(queriedA, queriedB, intersectingA, intersectingB, out Vector2 intersectionPoint))
                {
                    intersection = new Intersection()
                    {
                        queriedCollider = queriedEdge,
                        intersectingCollider = intersectingEdge,
                        point = intersectionPoint
                    };
                    return true;
                }
            }
        }

        //check overlaps
        Vector2 queriedA_ = queriedEdge.transform.TransformPoint(queriedEdge.points[0]);
        Vector2 queriedB_ = queriedEdge.transform.TransformPoint(queriedEdge.points[queriedEdge.pointCount - 1]);

        Vector2 intersectingA_ = intersectingEdge.transform.TransformPoint(intersectingEdge.points[0]);
        Vector2 intersectingB_ = intersectingEdge.transform.TransformPoint(intersectingEdge.points[intersectingEdge.pointCount - 1]);

        Vector2 overlapPoint = Vector2.zero;

        bool intersected = false;

        // Each test runs only while nothing has matched yet, so overlapPoint keeps the result of
        // the first match: the queried chord's ends are tried against the intersecting chord
        // before the reverse.
        if (!intersected)
            intersected |= PointLineProximityIntersect(intersectingA_, intersectingB_, queriedA_, _parameters.physicalOverlapThreshold, out overlapPoint);

        if (!intersected)
            intersected |= PointLineProximityIntersect(intersectingA_, intersectingB_, queriedB_, _parameters.physicalOverlapThreshold, out overlapPoint);

        if (!intersected)
            intersected |= PointLineProximityIntersect(queriedA_, queriedB_, intersectingA_, _parameters.physicalOverlapThreshold, out overlapPoint);

        if (!intersected)
            intersected |= PointLineProximityIntersect(queriedA_, queriedB_, intersectingB_, _parameters.physicalOverlapThreshold, out overlapPoint);

        intersection = new Intersection()
        {
            queriedCollider = queriedEdge,
            intersectingCollider = intersectingEdge,
            point = overlapPoint,
            overlapped = true
        };

        return intersected;
    }

    /// <summary>
    /// Projects the point onto the clamped segment and, if it lies within proximity, casts a ray
    /// from the point to its projection on a fixed layer mask; the link counts only when nothing
    /// solid blocks it (no hit, or a trigger). The reported contact is the midpoint between the
    /// point and its projection.
    /// </summary>
    private bool PointLineProximityIntersect(Vector2 P1, Vector2 P2, Vector2 point, float proximity, out Vector2 intersect)
    {
        intersect = Vector2.zero;

        Vector2 projectedPoint = ProjectPointOntoLine(P1, P2, point);

        if (Vector2.SqrMagnitude(point - projectedPoint) <= proximity * proximity)
        {
            Vector2 direction = projectedPoint - point;
            RaycastHit2D hit = Physics2D.Raycast(point, direction.normalized, direction.magnitude, (1 << 10) | (1 << 12));

            //we want to make sure it's not obstructed. It could be a terrible implementation except that the physics raycast will only execute if the projected segments intersect the proximity boundary of wherever it's colliding.
            if (hit.collider == null || hit.collider.isTrigger)
            {
                    intersect = Vector2.Lerp(point, projectedPoint, 0.5f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clamps to the segment ends. Example: P1 (0,0), P2 (4,0), point (5,1) gives t = 5, which is
    /// past the length 4, so P2 is returned. A zero-length segment normalizes to zero, so t is 0
    /// and P1 is returned.
    /// </summary>
    private static Vector2 ProjectPointOntoLine( Vector2 P1, Vector2 P2, Vector2 point )
    {
        Vector2 point_to_p1 = point - P1;
        Vector2 direction = (P2 - P1).normalized;

        float t = Vector2.Dot( point_to_p1, direction );

        if ( t <= 0.0f )
        {
            return P1;
        }
        else if (t >= (P2-P1).magnitude)
        {
            return P2;
        }
        else
        {
            return P1 + direction * t;
        }
    }

    /// <summary>
    /// Finds where segment B crosses the infinite line through A, as parameter ua along B, then
    /// accepts the point only if it falls inside A's bounding box with a 0.001 tolerance. Example:
    /// A (0,0)-(2,0), B (1,-1)-(1,1): denom = -4, ua = -2 / -4 = 0.5, point (1,0), which lies
    /// inside A's box, so true.
    /// </summary>
    private static bool IntersectLines( Vector2 A1, Vector2 A2, Vector2 B1, Vector2 B2, out Vector2 point )
    {
        point = Vector2.zero;

        // Exact zero only catches perfectly parallel or zero-length segments; near-parallel pairs
        // are already filtered out by IntersectEdges.
        float denom = ( B2.x - B1.x ) * ( A2.y - A1.y ) - ( B2.y - B1.y ) * ( A2.x - A1.x );

        //Vectors are parallel
        if ( denom == 0 )
        {
            return false;
        }

        //Ratio of length of vector AB to line segment between two lines

        float ua = ( ( A1.x - B1.x ) * ( A2.y - A1.y ) - ( A1.y - B1.y ) * ( A2.x - A1.x ) ) / denom;

        // intersecting point is out of the segment of the intersecting edge
        if ( ua < 0f || ua > 1f )
        {
            return false;
        }

        Vector2 interpolation = new Vector2( B1.x + (B2.x-B1.x)*ua, B1.y + (B2.y-B1.y)*ua );

        if (interpolation.x >= Mathf.Min(A1.x,A2.x) - 0.001f && interpolation.x <= Mathf.Max(A2.x, A1.x) + 0.001f
            && interpolation.y >= Mathf.Min(A1.y,A2.y) - 0.001f && interpolation.y <= Mathf.Max(A2.y, A1.y) + 0.001f)
        {
            point = interpolation;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Collects sample points at 15%, 50% and 85% along each segment, measured from vertex i back
    /// toward vertex i-1, for surfaces that have at least one outgoing connection. Duplicates are
    /// skipped with a linear List.Contains. The three points along the bottom of the current boat's
    /// constructible area are appended afterwards without that check.
    /// </summary>
    public List<Vector2> GetPointsOnEachSurface(bool onlyKeepPhysicallyConnectedSurfaces = false, bool onlyKeepHorizontalSurfaces = false)
    {
        List<Vector2> points = new List<Vector2>();
        HashSet<SurfaceConnection> connections = new HashSet<SurfaceConnection>();

        foreach (Surface surface in this._graph.Keys)
        {
            if ( surface.collider == null )
                continue;

            bool hasPhysicalConnection = false;

            if(this._graph.TryGetValue(surface, out connections))
            {
                if(connections != null && connections.Count > 0)
                {
                    if (onlyKeepPhysicallyConnectedSurfaces)
                    {
                        foreach (SurfaceConnection con in connections)
                        {
                            if (con.type == SurfaceConnection.Type.Physical)
                            {
                                hasPhysicalConnection = true;
                            }
                        }

                    }

                    // Equivalent to: keep the surface unless physical-only filtering is on and it
                    // has no Physical connection.
                    if ((onlyKeepPhysicallyConnectedSurfaces && hasPhysicalConnection) || !onlyKeepPhysicallyConnectedSurfaces)
                    {
                        for (int i = 1; i < surface.collider.pointCount; i++)
                        {
                            Vector2 p1 = GetWorldPoint(surface.collider, i);
                            Vector2 p2 = GetWorldPoint(surface.collider, i - 1);

                            // There were super thin slices at the end of edge
                            Vector2 ref75 = Vector2.Lerp(p1, p2, 0.15f);
                            Vector2 ref25 = Vector2.Lerp(p1, p2, 0.85f);

                            Vector2 halfWayPoint = Vector2.Lerp(p1, p2, 0.5f);

                            // Filter out single side walls
                            if(onlyKeepHorizontalSurfaces && Mathf.Abs(ref75.y - halfWayPoint.y) > 0.5f)
                            {
                                continue;
                            }

                            // Only the 15% point is tested against the constructible zone and the
                            // y > -1 floor; the other two samples of the segment follow its
                            // result.
                            if (GameUtil.BoatManager.IsPointInConstructibleZone(ref75) && ref75.y > -1) // Also check if it in the constructible zone
                            {
                                if (!points.Contains(ref75))
                                {
                                    points.Add(ref75);
                                }

                                if (!points.Contains(ref25))
                                {
                                    points.Add(ref25);
                                }

                                if (!points.Contains(halfWayPoint))
                                {
                                    points.Add(halfWayPoint);
                                }
                            }
                        }
                    }

                }

            }
        }

        // Example: botLeft (-4,0) and ConstructibleTopRight (6,5) give botRight (6,0), distance 10
        // and center (1,0).
        Vector2 botLeft = GameUtil.BoatManager.CurrentBoat.ConstructibleBotLeft;
        Vector2 botRight = new Vector2(GameUtil.BoatManager.CurrentBoat.ConstructibleTopRight.x, botLeft.y);
        float distance = botRight.x - botLeft.x;
        Vector2 center = new Vector2(botRight.x - distance / 2, botLeft.y);

        points.Add(botLeft);
        points.Add(center);
        points.Add(botRight);

        return points;
    }

    /// <summary>
    /// Reads the live collider with its offset, unlike Surface.ColliderWorldPoints, which is a
    /// cached copy.
    /// </summary>
    private Vector2 GetWorldPoint(EdgeCollider2D surface, int index)
    {
        return surface.transform.TransformPoint(surface.points[index] + surface.offset);
    }

    /// <summary>
    /// Builds a 1x1 white texture on first access and reuses it afterwards.
    /// </summary>
    private Texture2D lineTexture
    {
        get
        {
            if (this._lineTexture == null)
            {
                this._lineTexture = new Texture2D(1, 1);

                this._lineTexture.SetPixel(0, 0, Color.white);
                this._lineTexture.Apply();
            }

            return this._lineTexture;
        }
    }
    /// <summary>
    /// Builds a 1x1 dark grey texture at 30% alpha on first access and reuses it afterwards.
    /// </summary>
    private Texture2D labelTexture
    {
        get
        {
            if (this._labelTexture == null)
            {
                Color lcolor = new Color(.2f, .2f, .2f, .3f);
                this._labelTexture = new Texture2D(1, 1);

                this._labelTexture.SetPixel(0, 0, lcolor);
                this._labelTexture.Apply();
            }

            return this._labelTexture;
        }
    }

    /// <summary>
    /// Hooks the overlay only in dev mode. The built-in pipeline (no render pipeline asset) uses
    /// Camera.onPostRender; a scriptable pipeline uses endCameraRendering.
    /// </summary>
    private void OnEnable()
    {
        if(PlatformManager.Instance.isDevMode == false) return; 
        if (GraphicsSettings.renderPipelineAsset == null)
        {
            Camera.onPostRender += this.OnRendered;
        }
        else
        {
            RenderPipelineManager.endCameraRendering += OnRendered;
        }
    }

    private void OnDisable()
    {
        // Mirrors OnEnable so each handler is removed from the same event it was added to.
        if(PlatformManager.Instance.isDevMode == false) return; 
        if (GraphicsSettings.renderPipelineAsset == null)
        {
            Camera.onPostRender -= this.OnRendered;
        }
        else
        {
            RenderPipelineManager.endCameraRendering -= OnRendered;
        }
    }
    //Required to handle SRP rendering as camera.onPostRender isn't supported
    private void OnRendered(ScriptableRenderContext context, Camera camera)
    {
        OnRendered(camera);
    }

    /// <summary>
    /// Draws only for ExplorationCamera.ScreenCamera and only while the debug-nav game flag is set.
    /// The material is created once with alpha blending, no culling and no depth writes. Every call
    /// then issues a single GL.LINES batch: surfaces as consecutive point pairs, then every
    /// non-Physical connection as one line from source to destination point.
    /// </summary>
    private void OnRendered(Camera camera)
    {
        if (camera != ExplorationCamera.ScreenCamera)
            return;

        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_SHOW_DEBUG_NAV))
            return;

        if (this._debugMaterial is null)
        {
            Shader shader = Shader.Find("Hidden/Internal-Colored");
            this._debugMaterial = new Material(shader);
            this._debugMaterial.hideFlags = HideFlags.HideAndDontSave;

            //Turn on alpha blending
            this._debugMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            this._debugMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);

            //Turn backface culling off
            this._debugMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);

            //Turn off depth writes
            this._debugMaterial.SetInt("_ZWrite", 0);
        }

        this._debugMaterial.SetPass(0);

        GL.PushMatrix(); // save project matrix
        GL.MultMatrix(this.transform.localToWorldMatrix);

        GL.Begin(GL.LINES);

        foreach (Surface surface in this._graph.Keys)
        {
            // The colour is chosen before the null-collider check; disabled surfaces are skipped
            // entirely unless showDisabledEdgesAndSurfaces is set.
            if (surface.isActiveInGraph)
            {
                GL.Color(this._editorPrefs.surfaceColor);
            }
            else
            {
                if (!this._editorPrefs.showDisabledEdgesAndSurfaces)
                    continue;

                GL.Color(this._editorPrefs.disabledSurfaceColor);
            }

            if (surface.collider == null)
                continue;

            for (int j = 0; j < surface.ColliderWorldPoints.Count - 1; j++)
            {
                GL.Vertex(surface.ColliderWorldPoints[j]);
                GL.Vertex(surface.ColliderWorldPoints[j + 1]);
            }
        }

        foreach (HashSet<SurfaceConnection> connections in this._graph.Values)
        {
            if (connections == null)
                continue;

            foreach (SurfaceConnection connection in connections)
            {
                if (connection.isActiveInGraph)
                {
                    GL.Color(this._editorPrefs.connectionColor);
                }
                else
                {
                    if (!this._editorPrefs.showDisabledEdgesAndSurfaces)
                        continue;

                    GL.Color(this._editorPrefs.disabledConnectionColor);
                }

                // Physical connections have identical source and destination points, so a line for
                // them would have zero length.
                if (connection.type != SurfaceConnection.Type.Physical)
                {
                    GL.Vertex(connection.sourcePoint);
                    GL.Vertex(connection.destinationPoint);
                }
            }
        }

        GL.End();
        GL.PopMatrix();
    }

    public void DrawSceneGUI()
    {
    }

    /// <summary>
    /// Wraps one EdgeCollider2D with a cached list of its world-space points. It counts as active
    /// only while both its own flag and the collider's active state (sampled at construction and at
    /// each NotifySurfaceHasChanged) are true. The points are refreshed only by
    /// NotifySurfaceHasChanged, so moving the collider without calling it leaves them stale.
    /// </summary>
    [System.Serializable]
    public class Surface
    {
        public ActionDelegate<System.Action<Surface>> Changed = new ActionDelegate<System.Action<Surface>>();

        public EdgeCollider2D collider;
        public bool activeSelf { get; set; }
        public bool isActiveInGraph => this.activeSelf && this.colliderIsActive;

        private bool colliderIsActive = true;

        public List<Vector3> ColliderWorldPoints = new List<Vector3>();

        /// <summary>
        /// Shared buffer for PointLiesOnSurface; only the first 25 overlaps are examined.
        /// </summary>
        private Collider2D[] _hits = new Collider2D[25];

        public Surface(EdgeCollider2D collider)
        {
            this.collider = collider;
            this.colliderIsActive = collider.gameObject.activeInHierarchy && collider.isActiveAndEnabled;
            this.ComputeColliderWorldPoints();

            this.activeSelf = true;
        }

        /// <summary>
        /// A negative layerMask (the default -1) queries all layers. The result is true only if
        /// this surface's own collider is among the circle's overlaps.
        /// </summary>
        public bool PointLiesOnSurface(Vector3 point, float radius = 0.01f, int layerMask = -1)
        {
            int hitsAmount = (layerMask >= 0)
                ? Physics2D.OverlapCircleNonAlloc(point, radius, this._hits, layerMask)
                : Physics2D.OverlapCircleNonAlloc(point, radius, this._hits);

            bool pointLiesOnSurface = false;

            for (int i = 0; i < hitsAmount; i++)
            {
                if (this._hits[i] == this.collider)
                {
                    pointLiesOnSurface = true;
                    break;
                }
            }

            return pointLiesOnSurface;
        }

        /// <summary>
        /// Refreshes active state and world points, then raises Changed, which every connection
        /// using this surface handles by re-checking its endpoint.
        /// </summary>
        public void NotifySurfaceHasChanged()
        {
            this.colliderIsActive = this.collider.gameObject.activeInHierarchy && this.collider.isActiveAndEnabled;
            this.ComputeColliderWorldPoints();

            Changed.Invoke(this);
        }

        /// <summary>
        /// Snaps both positions to their nearest segments and measures the distance along the
        /// polyline between the snapped points. Example: points (0,0),(2,0),(2,2),(4,2) from (1,0)
        /// to (3,2): segments 0 and 2, cost 1 + 2 + 1 = 4. It needs at least two world points,
        /// otherwise the segment index is -1 and the indexing throws.
        /// </summary>
        public virtual float TraversalCost(Vector3 from, Vector3 to)
        {
            int indexFrom = this.GetSegmentIndexForPosition(from);
            int indexTo = this.GetSegmentIndexForPosition(to);

            Vector2 A1 = ColliderWorldPoints[indexFrom];
            Vector2 A2 = ColliderWorldPoints[indexFrom + 1];
            Vector2 projectedFrom = this.ProjectPointToLine(A1, A2, from);

            A1 = ColliderWorldPoints[indexTo];
            A2 = ColliderWorldPoints[indexTo + 1];
            Vector2 projectedTo = this.ProjectPointToLine(A1, A2, to);

            if (indexFrom == indexTo)
            {
                return Vector2.Distance(projectedFrom, projectedTo);
            }

            float cost = 0;

            int min = Mathf.Min(indexFrom, indexTo);
            int max = Mathf.Max(indexFrom, indexTo);

            Vector2 minNode = min == indexFrom ? projectedFrom : projectedTo;
            Vector2 maxNode = max == indexFrom ? projectedFrom : projectedTo;
            cost += Vector2.Distance(minNode, ColliderWorldPoints[min + 1]);

            for (int i = min + 1; i < max; i++)
            {
                cost += Vector2.Distance(ColliderWorldPoints[i], ColliderWorldPoints[i + 1]);
            }

            cost += Vector2.Distance(ColliderWorldPoints[max], maxNode);

            return cost;
        }

        /// <summary>
        /// Strict less-than means ties go to the earlier segment, so a position exactly on a shared
        /// vertex maps to the segment before it.
        /// </summary>
        private int GetSegmentIndexForPosition(Vector3 point)
        {
            int path = -1;
            float minDistance = float.MaxValue;

            for (int i = 1; i < ColliderWorldPoints.Count; i++)
            {
                Vector2 A1 = ColliderWorldPoints[i - 1];
                Vector2 A2 = ColliderWorldPoints[i];
                float distance = Vector2.Distance(this.ProjectPointToLine(A1, A2, point), point);

                if (distance < minDistance)
                {
                    path = i - 1;
                    minDistance = distance;
                }
            }

            return path;
        }

        /// <summary>
        /// Clamps the projection parameter to 0..1 so the result stays on the segment; a
        /// zero-length segment returns A1.
        /// </summary>
        private Vector2 ProjectPointToLine(Vector2 A1, Vector2 A2, Vector2 point)
        {
            Vector2 vectorFromA1ToPoint = point - A1;
            Vector2 line = A2 - A1;

            if (line.sqrMagnitude == 0)
            {
                return A1;
            }

            float result = Vector2.Dot(line, vectorFromA1ToPoint) / line.sqrMagnitude;

            var restoreToRange = Mathf.Max(0, Mathf.Min(1, result));

            return A1 + restoreToRange * line;
        }

        /// <summary>
        /// Applies the collider offset before the transform, giving the same world positions that
        /// GetWorldPoint computes.
        /// </summary>
        private void ComputeColliderWorldPoints()
        {
            this.ColliderWorldPoints.Clear();

            for (int i = 0; i < this.collider.pointCount; i++)
            {
                Vector3 point = (Vector3)this.collider.points[i];
                point += (Vector3)this.collider.offset;
                point = this.collider.transform.TransformPoint(point);
                this.ColliderWorldPoints.Add(point);
            }
        }
    }

    /// <summary>
    /// Directed link between two surfaces. It is connected only while each endpoint point lies
    /// within connectionProximity of its surface's collider, tested on that collider's own layer.
    /// Setters re-check status and raise Changed only when the value actually changes. The
    /// constructor subscribes to both surfaces' Changed events, so a surface notification cascades
    /// into its connections.
    /// </summary>
    [System.Serializable]
    public class SurfaceConnection
    {
        public ActionDelegate<System.Action<SurfaceConnection>> Changed = new ActionDelegate<System.Action<SurfaceConnection>>();

        private bool _activeSelf;

        private Vector3 _sourcePoint;
        private Vector3 _destinationPoint;

        private float _connectionProximity;

        public Vector2 inputDirection;
        public BaseController.CommandBlock commandBlock;

        public bool activeSelf
        {
            get { return this._activeSelf; }
            set
            {
                if (this._activeSelf != value)
                {
                    this._activeSelf = value;
                    this.UpdateSourceConnectionStatus();
                    this.UpdateDestinationConnectionStatus();

                    Changed.Invoke(this);
                }
            }
        }
        /// <summary>
        /// All four conditions must hold: both surfaces active, this connection active, and both
        /// endpoints touching their surfaces.
        /// </summary>
        public bool isActiveInGraph => this.source.isActiveInGraph &&
            this.destination.isActiveInGraph &&
            this.activeSelf &&
            this.connected;

        public bool connected => this.sourceConnected && this.destinationConnected;
        /// <summary>
        /// Both flags start false and are computed only when a point, the proximity, activeSelf or
        /// a surface changes. A point set to Vector3.zero is never re-checked because the setter
        /// sees no change.
        /// </summary>
        public bool sourceConnected { get; protected set; }
        public bool destinationConnected { get; protected set; }

        public Type type { get; private set; }

        public Surface source { get; private set; }
        public Surface destination { get; private set; }

        public Vector3 sourcePoint
        {
            get { return this._sourcePoint; }
            set
            {
                if (value != this._sourcePoint)
                {
                    this._sourcePoint = value;
                    this.UpdateSourceConnectionStatus();

                    Changed.Invoke(this);
                }
            }
        }
        public Vector3 destinationPoint
        {
            get { return this._destinationPoint; }
            set
            {
                if (value != this._destinationPoint)
                {
                    this._destinationPoint = value;
                    this.UpdateDestinationConnectionStatus();

                    Changed.Invoke(this);
                }
            }
        }

        public float connectionProximity
        {
            get { return this._connectionProximity; }
            set
            {
                if (this._connectionProximity != value)
                {
                    this._connectionProximity = value;

                    this.UpdateDestinationConnectionStatus();
                    this.UpdateSourceConnectionStatus();

                    Changed.Invoke(this);
                }
            }
        }

        public SurfaceConnection(Type type, Surface source, Surface destination)
        {
            this.type = type;
            this.source = source;
            this.destination = destination;
            // Same default radius as PointLiesOnSurface. The backing field is written directly so
            // no status update runs before the points are set.
            this._connectionProximity = 0.01f;

            // The handlers capture this connection, so each surface's Changed delegate keeps every
            // connection built on it reachable.
            source.Changed += (surf) =>
            {
                this.UpdateSourceConnectionStatus();
                Changed.Invoke(this);
            };

            destination.Changed += (surf) =>
            {
                this.UpdateDestinationConnectionStatus();
                Changed.Invoke(this);
            };

            this._activeSelf = true;
        }

        /// <summary>
        /// Defaults to plain distance; subclasses can override it to weight connection types
        /// differently.
        /// </summary>
        public virtual float Cost()
        {
            return this.Distance();
        }

        /// <summary>
        /// Teleport and Physical cost nothing; every other type costs the straight-line distance
        /// between its two points.
        /// </summary>
        public virtual float Distance()
        {
            if (this.type == NavigationGraph.SurfaceConnection.Type.Teleport || type == Type.Physical)
                return 0f;

            return Vector2.Distance(this.sourcePoint, this.destinationPoint);
        }

        /// <summary>
        /// An inactive connection or a missing source forces false; otherwise a circle of radius
        /// connectionProximity at sourcePoint must overlap the source collider on its own layer.
        /// </summary>
        protected virtual void UpdateSourceConnectionStatus()
        {
            if (!this.activeSelf)
            {
                this.sourceConnected = false;
                return;
            }

            if(this.source == null)
            {
                this.sourceConnected = false;
                return;
            }

            this.sourceConnected = this.source.PointLiesOnSurface(this.sourcePoint, this.connectionProximity, 1 << this.source.collider.gameObject.layer);
        }

        /// <summary>
        /// Same rule as the source side, applied to destinationPoint and the destination collider.
        /// </summary>
        protected virtual void UpdateDestinationConnectionStatus()
        {
            if (!this.activeSelf)
            {
                this.destinationConnected = false;
                return;
            }

            if (this.destination == null)
            {
                this.destinationConnected = false;
                return;
            }

            this.destinationConnected = this.destination.PointLiesOnSurface(this.destinationPoint, this.connectionProximity, 1 << this.destination.collider.gameObject.layer);
        }

        /// <summary>
        /// RegenerateGraph itself creates only Physical and Jump connections; any other type enters
        /// the graph only through IExternalSurfaceConnection.
        /// </summary>
        public enum Type
        {
            Physical,
            Teleport,
            Jump,
            Command
        }
    }

    /// <summary>
    /// Tuning values read during graph generation; distances are in world units.
    /// </summary>
    [System.Serializable]
    public class Parameters
    {
        [Header("Graph Generation")]
        public LayerType navigationLayer;
        [Tooltip("The radius around the edge collider that constitutes as the edges overlapping")]
        public float physicalOverlapThreshold;
        [Tooltip("Whether or not to generate vertical jump nodes when regenerating graph")]
        public bool generateVerticalJumpNodes;
        [Tooltip("Whether or not to generate horizontal jump nodes when regenerating graph")]
        public bool generateHorizontalJumpNodes;
        public LayerMask cullingLayers;

        [Header("Automatic Connection Generation")]
        [Tooltip("The maximum slope that's considered an horizontal surface for the purposes of vertical jump generation")]
        public float horizontalSurfaceMaxSlope = 15;
        [Tooltip("The distance between generated jump nodes on a surface. The lower, the more jump nodes.")]
        public float verticalJumpNodeSeperation = 3.5f;
        [Tooltip("The min distance from the endpoint of a surface that jump nodes can generate. Increase this to prevent jump nodes being too close to the edge. This value can be overridden by the algorithm in edge cases.")]
        public float minHorizontalSurfaceOffset = 1f;
        [Tooltip("The range of height between two horizontal surfaces that a jump node will generate.")]
        public ValueRange verticalJumpHeightRange = new ValueRange(1.5f, 500);
        [Tooltip("The max distance at which a drop through platform is considered to belong to a navigation edge")]
        public float maxLevelBoundDistance = 1f;

        [Tooltip("The horizontal distance a jump node must be from a ladder to avoid being culled")]
        public float cullRange = 1;
        [Tooltip("The vertical offset from the top / bottom of the connection to check for culling. Making this number larger makes the box check smaller")]
        public float cullVerticalOffset = 2.5f;

        [Tooltip("The maximum colinearity two lines can have to be tested for intersection. Else they're tested for overlap")]
        public float intersectionMaxColinearityCoefficient = 0.9f;
    }

    /// <summary>
    /// Colours and toggles read by the runtime GL overlay in OnRendered.
    /// </summary>
    [System.Serializable]
    public class EditorPreferences
    {
        public bool showDistanceAndCostLabels;
        public bool showDisabledEdgesAndSurfaces;

        public Color surfaceColor = Color.green;
        public float surfaceScale = 1f;

        public Color connectionColor = Color.blue;
        public float connectionScale = 1f;

        public Color disabledSurfaceColor = new Color(1, 0, 0, 0.3f);
        public Color disabledConnectionColor = new Color(1, 0, 0, 0.3f);
    }

    /// <summary>
    /// Implement this interface if you want the navigation graph to be updated with callbacks upon regeneration.
    /// </summary>
    public interface IExternalSurfaceConnection
    {
        /// <summary>
        /// Called on every rebuild after surfaces and physical connections exist. Returning null
        /// adds nothing, and any surface used by the returned connection is added as a key.
        /// </summary>
        SurfaceConnection RegenerateConnection(NavigationGraph graph);
    }

    /// <summary>
    /// Implement this interface if you wish to do something to a navigation surface upon regeneration
    /// </summary>
    public interface ISurfaceModifier
    {
        /// <summary>
        /// Runs while the graph is still empty during a rebuild, before this surface is added, so
        /// graph queries made here see neither it nor its neighbours.
        /// </summary>
        void SurfaceGeneratedCallback(NavigationGraph graph, Surface surface);
    }

    /// <summary>
    /// overlapped is set when the result comes from the endpoint-proximity pass rather than a
    /// segment crossing.
    /// </summary>
    protected struct Intersection
    {
        public Collider2D queriedCollider;
        public Collider2D intersectingCollider;
        public Vector2 point;
        public bool overlapped;
    }
}
