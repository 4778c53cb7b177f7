/*
 * Reduces a flyer's A* path to straight hops. After the base processing, only the first waypoint,
 * the last waypoint, and waypoints entered or left by a teleport are kept.
 */
using System.Collections.Generic;

public class FlyerAStarPathfinder : AStarPathfinder {

    protected override void ProcessWaypoints(List<BasePathfinder.Waypoint> waypoints) {
        base.ProcessWaypoints(waypoints);

        List<BasePathfinder.Waypoint> processedWaypoints = new List<BasePathfinder.Waypoint>();
        foreach (var waypoint in waypoints) {
            // Example: for A, B, C, D where B teleports to C, the result is A, B, C, D with new
            // hops A to B and C to D. With no teleports the result is A, D.
            if (waypoint == waypoints[0]) {
                processedWaypoints.Add(waypoint);
            }

            if (waypoint.incomingConnection != null && waypoint.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Teleport) {
                processedWaypoints.Add(waypoint);
            }
            else if (waypoint == waypoints[waypoints.Count - 1] || waypoint.outgoingConnection != null && waypoint.outgoingConnection.type == NavigationGraph.SurfaceConnection.Type.Teleport) {
                // The new Jump connection runs straight from the last kept waypoint to this one.
                // It is set as the outgoing link of the former and the incoming link of the
                // latter.
                BasePathfinder.Waypoint lastProcessed = processedWaypoints[processedWaypoints.Count - 1];
                AlwaysConnectedSurfaceConnection connection = new AlwaysConnectedSurfaceConnection(
                    NavigationGraph.SurfaceConnection.Type.Jump,
                    lastProcessed.surface,
                    waypoint.surface);
                connection.sourcePoint = lastProcessed.position;
                connection.destinationPoint = waypoint.position;

                lastProcessed.outgoingConnection = connection;
                waypoint.incomingConnection = connection;
                processedWaypoints.Add(waypoint);
            }
        }

        waypoints.Clear();
        waypoints.AddRange(processedWaypoints);
    }

    /// <summary>
    /// Connection whose status updates set both the source and destination flags to true without
    /// checking anything; it is used for the synthetic hops.
    /// </summary>
    public class AlwaysConnectedSurfaceConnection : NavigationGraph.SurfaceConnection {
        public AlwaysConnectedSurfaceConnection(
            Type type,
            NavigationGraph.Surface source,
            NavigationGraph.Surface destination) : base(type, source, destination) {
        }

        protected override void UpdateDestinationConnectionStatus() {
            destinationConnected = true;
        }

        protected override void UpdateSourceConnectionStatus() {
            sourceConnected = true;
        }
    }
}
