/*
 * Search runs as a coroutine that expands at most maxIterationsPerFrame nodes per frame, yielding
 * between batches until it reaches the destination surface or runs out of nodes. openSet orders
 * the candidates by estimated total cost, openNodes finds a surface's pending node so a cheaper
 * route can lower its priority, and closedSet holds the finished surfaces. On success the cameFrom
 * chain is turned into waypoints. Subclasses can change the cost and the estimate through
 * CostBetween and Heuristic.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// A* over the navigation graph: a search node is a surface, reached at the point where the connection used lands on it.
public class AStarPathfinder : BasePathfinder {
    /// <summary>
    /// position is where the agent stands on the surface, which is the landing point of
    /// connectionUsed, or the agent's own position for the start node.
    /// </summary>
    public class SearchNode {
        public Vector3 position;
        public NavigationGraph.Surface surface;
        public SearchNode cameFrom;
        public NavigationGraph.SurfaceConnection connectionUsed;
        public float costSoFar;
        public float totalEstimatedCost;

        public SearchNode(Vector3 position, NavigationGraph.Surface surface, SearchNode cameFrom, NavigationGraph.SurfaceConnection connectionUsed) {
            this.position = position;
            this.surface = surface;
            this.cameFrom = cameFrom;
            this.connectionUsed = connectionUsed;
        }
    }

    protected override IEnumerator Search(IAgent agent, List<Waypoint> waypoints) {
        // Clearing first means every early exit, and a failed search, leaves an empty waypoint
        // list.
        waypoints.Clear();
        if (agent == null || graph == null) yield break;

        NavigationGraph.Surface startSurface = agent.CurrentSurface();
        NavigationGraph.Surface destinationSurface = agent.CurrentDestinationSurface();
        if (startSurface == null || destinationSurface == null) yield break;

        Vector3 destination = agent.CurrentDestinationOnGraph();
        SearchNode startNode = new SearchNode(agent.CurrentPositionOnGraph(), startSurface, null, null);
        // The start node's costSoFar is 0, so its estimated total is the heuristic alone.
        startNode.totalEstimatedCost = Heuristic(startNode, destination);

        PriorityQueue<float, SearchNode> openSet = new PriorityQueue<float, SearchNode>();
        Dictionary<NavigationGraph.Surface, SearchNode> openNodes = new Dictionary<NavigationGraph.Surface, SearchNode>();
        HashSet<NavigationGraph.Surface> closedSet = new HashSet<NavigationGraph.Surface>();
        openSet.Enqueue(startNode.totalEstimatedCost, startNode);
        openNodes.Add(startSurface, startNode);

        SearchNode reached = null;
        while (reached == null && openSet.Count > 0) {
            // Mathf.Max(1, …) keeps the search progressing even if the per-frame budget is set to
            // 0 or below.
            for (int iteration = 0; iteration < Mathf.Max(1, _parameters.maxIterationsPerFrame) && openSet.Count > 0; ++iteration) {
                SearchNode current = openSet.DequeueMin();
                openNodes.Remove(current.surface);

                // The goal is tested when a node is dequeued, not when it is generated, so the
                // route accepted is the cheapest one found.
                if (current.surface == destinationSurface) {
                    reached = current;
                    break;
                }

                closedSet.Add(current.surface);

                foreach (var connection in graph.GetConnectionsFor(current.surface, agent.SurfaceConnectionFilter())) {
                    // Inactive connections and surfaces that are already finished are skipped.
                    if (!connection.isActiveInGraph || closedSet.Contains(connection.destination)) continue;

                    float newCost = current.costSoFar + CostBetween(current, connection);

                    if (openNodes.TryGetValue(connection.destination, out SearchNode neighbour)) {
                        // For example, if the current node's cost is 10 and this step costs 4, 14
                        // replaces a pending 16, but 16 or more does not.
                        if (newCost >= neighbour.costSoFar) continue;

                        // A cheaper route can land at a different point, so the node's position is
                        // moved along with its parent and cost.
                        neighbour.position = connection.destinationPoint;
                        neighbour.cameFrom = current;
                        neighbour.connectionUsed = connection;
                        neighbour.costSoFar = newCost;
                        neighbour.totalEstimatedCost = newCost + Heuristic(neighbour, destination);
                        openSet.UpdatePriority(neighbour.totalEstimatedCost, neighbour);
                    }
                    else {
                        neighbour = new SearchNode(connection.destinationPoint, connection.destination, current, connection);
                        neighbour.costSoFar = newCost;
                        neighbour.totalEstimatedCost = newCost + Heuristic(neighbour, destination);
                        openSet.Enqueue(neighbour.totalEstimatedCost, neighbour);
                        openNodes.Add(connection.destination, neighbour);
                    }
                }
            }

            // Yields only when the search is neither finished nor exhausted, so a search that ends
            // in one frame does not wait a frame.
            if (reached == null && openSet.Count > 0) {
                yield return null;
            }
        }

        if (reached == null) yield break;

        LinkedList<Waypoint> path = new LinkedList<Waypoint>();
        // Walks back from the goal, adding a waypoint at each connection's landing point, and
        // stops at the start node, which has no connection.
        for (SearchNode node = reached; node.cameFrom != null; node = node.cameFrom) {
            path.AddFirst(new Waypoint(node.connectionUsed.destinationPoint, node.surface, node.connectionUsed, null));
        }
        // The start and the exact destination point are added at both ends. When the agent is
        // already on the destination surface, the path is just these two waypoints.
        path.AddFirst(new Waypoint(startNode.position, startSurface, null, null));
        path.AddLast(new Waypoint(destination, destinationSurface, null, null));
        waypoints.AddRange(path);
    }

    protected virtual float CostBetween(SearchNode from, NavigationGraph.SurfaceConnection connection) {
        // A step costs the walk across the current surface to the connection's source point plus
        // the connection's own cost.
        return from.surface.TraversalCost(from.position, connection.sourcePoint) + connection.Cost();
    }

    protected virtual float Heuristic(SearchNode node, Vector3 destination) {
        // The Vector3 values convert to Vector2, so the estimate ignores z.
        return Vector2.Distance(node.position, destination);
    }
}
