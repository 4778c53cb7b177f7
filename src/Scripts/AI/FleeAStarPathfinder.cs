/*
 * Runs an A* search over navigation surfaces as a coroutine, expanding up to
 * _parameters.maxIterationsPerFrame nodes before yielding a frame. Nodes are matched by surface,
 * and connections whose path crosses a player-only collider are dropped. Heuristic discounts
 * surfaces free of the player and the cat, which steers the route away from them. Waypoints are
 * filled from start to end on success and left empty otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class FleeAStarPathfinder : AStarPathfinder {
    private const float _weight = 0.5f;
    private ContactFilter2D _filter;
    /// <summary>
    /// Search's linecast uses this filter, so Awake must run before any search.
    /// </summary>
    private void Awake() {
        _filter = new ContactFilter2D();
        _filter.SetLayerMask(GameUtil.GetLayerMaskFromLayer((int)LayerType.COLLIDE_PLAYER_ONLY));
    }

    protected override IEnumerator Search(BasePathfinder.IAgent agent, List<BasePathfinder.Waypoint> waypoints) {
        waypoints.Clear();
        if (agent == null) yield break;

        Vector3 startPosition = agent.CurrentPositionOnGraph();
        Vector3 destinationPosition = agent.CurrentDestinationOnGraph();
        HashSet<SearchNode> closedSet = new HashSet<SearchNode>();
        PriorityQueue<float, SearchNode> openSet = new PriorityQueue<float, SearchNode>();

        // A zero-length circle cast of radius 0.5 finds a navigation collider overlapping the
        // start. A ray of the same length toward that hit point then gives the point on its
        // surface used as the start node.
        RaycastHit2D anyHit = Physics2D.CircleCast(startPosition, 0.5f, Vector2.zero, 0f, 1 << (int)LayerType.NAVIGATION);
        RaycastHit2D startHit = Physics2D.Raycast(startPosition, anyHit.point - (Vector2)startPosition,
            0.5f, 1 << (int)LayerType.NAVIGATION);
        NavigationGraph.Surface startSurface = graph.GetSurfaceFromCollider(startHit.collider);
        if (startSurface == null) yield break;
        SearchNode startNode = new SearchNode(startHit.point, startSurface, null, null);
        startNode.costSoFar = 0f;
        startNode.totalEstimatedCost = Heuristic(startNode, destinationPosition);

        anyHit = Physics2D.CircleCast(destinationPosition, 0.5f, Vector2.zero, 0f, 1 << (int)LayerType.NAVIGATION);
        RaycastHit2D destinationHit = Physics2D.Raycast(destinationPosition, anyHit.point - (Vector2)destinationPosition,
            0.5f, 1 << (int)LayerType.NAVIGATION);
        NavigationGraph.Surface destinationSurface = graph.GetSurfaceFromCollider(destinationHit.collider);
        if (destinationSurface == null) yield break;
        SearchNode destinationNode = new SearchNode(destinationHit.point, destinationSurface, null, null);

        openSet.Enqueue(startNode.totalEstimatedCost, startNode);

        SearchNode lastNode = null;
        bool pathFound = false;
        while(openSet.Count > 0) {
            for (int iteration = 0; iteration < _parameters.maxIterationsPerFrame && openSet.Count > 0; ++iteration) {
                lastNode = openSet.DequeueMin();
                // An improved node is enqueued again without its older entry being removed, so
                // once it has been expanded any later copies are skipped here.
                if (closedSet.Contains(lastNode)) continue;

                // The goal is reached on entering the destination surface, not on reaching a
                // particular point on it.
                if(lastNode.surface == destinationNode.surface) {
                    pathFound = true;
                    break;
                }

                closedSet.Add(lastNode);

                foreach(var connection in graph.GetConnectionsFor(lastNode.surface, agent.SurfaceConnectionFilter())) {
                    if (!connection.isActiveInGraph) continue;

                    // Surfaces already expanded are skipped, matched by surface rather than by
                    // node identity.
                    if (closedSet.Any((SearchNode node) => { return node.surface == connection.destination; })) {
                        continue;
                    }

                    float newCost = lastNode.costSoFar + CostBetween(lastNode, connection);

                    SearchNode neighborNode = null;
                    foreach(var node in openSet) {
                        if(node.Value.surface == connection.destination) {
                            neighborNode = node.Value;
                            break;
                        }
                    }

                    // A hit on the player-only layer between this connection's landing point and
                    // the current node's position discards the connection. Only the hit count is
                    // used; _hits is just the buffer.
                    if(Physics2D.Linecast(connection.destinationPoint, lastNode.position, _filter, _hits) > 0) continue;

                    if(neighborNode == null) {
                        neighborNode = new SearchNode(connection.destinationPoint, connection.destination, lastNode, connection);
                        neighborNode.costSoFar = newCost;
                        neighborNode.totalEstimatedCost = newCost + Heuristic(neighborNode, destinationPosition);
                        openSet.Enqueue(neighborNode.totalEstimatedCost, neighborNode);
                    }
                    else if(newCost < neighborNode.costSoFar) {
                        neighborNode.costSoFar = newCost;
                        neighborNode.totalEstimatedCost = newCost + Heuristic(neighborNode, destinationPosition);
                        neighborNode.connectionUsed = connection;
                        neighborNode.cameFrom = lastNode;
                        openSet.Enqueue(neighborNode.totalEstimatedCost, neighborNode);
                    }
                }
            }

            if(pathFound) {
                break;
            }

            yield return null;
        }

        if(pathFound) {
            LinkedList<Waypoint> tempWaypoints = new LinkedList<Waypoint>();

            // Walks parents back from the goal node, with each node adding the landing point of
            // the connection that reached it; the parentless start node ends the walk. If start
            // and destination share a surface, only the two snapped end points are added.
            while (lastNode.cameFrom != null) {
                tempWaypoints.AddFirst(new Waypoint(lastNode.connectionUsed.destinationPoint, lastNode.surface, lastNode.connectionUsed, null));
                lastNode = lastNode.cameFrom;
            }
            tempWaypoints.AddFirst(new Waypoint(startHit.point, startSurface, null, null));
            tempWaypoints.AddLast(new Waypoint(destinationHit.point, destinationSurface, null, null));

            waypoints.AddRange(tempWaypoints);
        }
    }

    protected override float Heuristic(SearchNode node, Vector3 destination) {
        // Example: at 8 units from the destination the estimate is 4 on a surface where neither
        // the player nor the cat stands, and 8 where either one stands.
        if (!IsObjectOnSurface(GameUtil.PlayerObject, node.surface.collider) && !IsObjectOnSurface(GameUtil.CatObject, node.surface.collider)) {
            return _weight * Vector2.Distance(node.position, destination);
        }
        return Vector2.Distance(node.position, destination);
    }

    private RaycastHit2D[] _hits = new RaycastHit2D[1];
}
