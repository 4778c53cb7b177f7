/*
 * Supplies the navigation graph with a Jump connection between two placed transforms.
 * RegenerateConnection snaps each transform onto a nearby navigation collider, builds the
 * connection and keeps a reference to it. Enabling or disabling the component then sets the
 * connection's activeSelf flag. When updateConnectionPositions is set, Update keeps the end points
 * following the transforms, and the position caches make it raycast only after an end transform
 * has moved.
 */
using UnityEngine;

public class JumpNode : MonoBehaviour, NavigationGraph.IExternalSurfaceConnection {
    public Transform jumpStartLocation;
    public Transform jumpGoalLocation;
    public Vector2 jumpInputDirection;
    public bool updateConnectionPositions;

    private Vector3 cachedStartLocation;
    private Vector3 cachedGoalLocation;
    private NavigationGraph.SurfaceConnection connection;

    void Update() {
        if(updateConnectionPositions && connection != null) {
            // If the snapped collider is no longer the connection's source surface, the raw
            // transform position is used instead, so the end point still follows the transform.
            if (cachedStartLocation != jumpStartLocation.position) {
                RaycastHit2D sourceHit = RaycastNearPoint(jumpStartLocation.position, 1 << (int)LayerType.NAVIGATION);
                if (sourceHit.collider == connection.source.collider) {
                    connection.sourcePoint = sourceHit.point;
                }
                else {
                    connection.sourcePoint = jumpStartLocation.position;
                }
                cachedStartLocation = jumpStartLocation.position;
            }
            if (cachedGoalLocation != jumpGoalLocation.position) {
                RaycastHit2D destinationHit = RaycastNearPoint(jumpGoalLocation.position, 1 << (int)LayerType.NAVIGATION);
                if (destinationHit.collider == connection.destination.collider) {
                    connection.destinationPoint = destinationHit.point;
                }
                else {
                    connection.destinationPoint = jumpGoalLocation.position;
                }
                cachedGoalLocation = jumpGoalLocation.position;
            }
        }
    }

    private void OnEnable() {
        if(connection != null) {
            connection.activeSelf = true;
        }
    }

    private void OnDisable() {
        if(connection != null) {
            connection.activeSelf = false;
        }
    }

    /// <summary>
    /// A zero-length circle cast of radius 0.5 finds any overlapping collider on the mask. A ray of
    /// that radius toward its reported point then returns the point on that collider's surface.
    /// </summary>
    private RaycastHit2D RaycastNearPoint(Vector2 point, int layermask) {
        float radius = 0.5f;
        RaycastHit2D anyHit = Physics2D.CircleCast(point, radius, Vector2.zero, 0f, layermask);
        return Physics2D.Raycast(point, anyHit.point - point, radius ,layermask);
    }

    public NavigationGraph.SurfaceConnection RegenerateConnection(NavigationGraph graph) {
        RaycastHit2D sourceHit = RaycastNearPoint(jumpStartLocation.position, 1 << (int)LayerType.NAVIGATION);
        RaycastHit2D destinationHit = RaycastNearPoint(jumpGoalLocation.position, 1 << (int)LayerType.NAVIGATION);

        // Returns null without building anything if either end is not on a surface known to the
        // graph.
        NavigationGraph.Surface sourceSurface = graph.GetSurfaceFromCollider(sourceHit.collider);
        if (sourceSurface == null) return null;
        NavigationGraph.Surface destinationSurface = graph.GetSurfaceFromCollider(destinationHit.collider);
        if (destinationSurface == null) return null;

        connection = new NavigationGraph.SurfaceConnection(NavigationGraph.SurfaceConnection.Type.Jump, 
            sourceSurface, 
            destinationSurface);
        connection.sourcePoint = sourceHit.point;
        connection.destinationPoint = destinationHit.point;
        connection.inputDirection = jumpInputDirection;
        // The caches are reset here so that Update does not re-snap ends that have not moved since
        // the connection was built.
        cachedStartLocation = jumpStartLocation.position;
        cachedGoalLocation = jumpGoalLocation.position;

        return connection;
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        Gizmos.DrawLine(jumpStartLocation.position, jumpGoalLocation.position);
    }
}
