/*
 * Creates a drop-down connection from the ground under this object to the first ground surface
 * below it, carrying a single command: a 0.5-second jump input pointing down. To find the landing
 * surface, the source collider is moved to the Ignore Raycast layer for one downward ray of up to
 * maxDropDistance, then set to the NAVIGATION layer. With updatePosition set, Update repeats this
 * after the object moves. The connection stays active only while both ends still land on the
 * surfaces it was built with. OnEnable and OnDisable toggle activeSelf.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

public class DynamicDropDownNode : MonoBehaviour, NavigationGraph.IExternalSurfaceConnection
{
    public bool updatePosition;

    private NavigationGraph.SurfaceConnection    connection;

    private Vector3 cachedPosition;

    private float maxDropDistance = 250f;

    private void OnEnable()
    {
        if (connection != null)
        {
            connection.activeSelf = true;
        }
    }

    private void OnDisable()
    {
        if (connection != null)
        {
            connection.activeSelf = false;
        }
    }

    private void Update()
    {
        if (connection != null && updatePosition && cachedPosition != transform.position)
        {
            // Reactivated first; the branches below switch it off again when either end has left
            // its original surface.
            connection.activeSelf = true;

            RaycastHit2D src = RaycastNearPoint(transform.position, GameUtil.layerGround);



            // If we are still connected to the same surface, don't change it
            if (src.collider == connection.source.collider)
            {
                connection.sourcePoint = src.point;

                var ground = src.collider.gameObject;
                ground.layer = LayerMask.NameToLayer("Ignore Raycast");
                RaycastHit2D dest = Physics2D.Raycast(transform.position, Vector2.down, maxDropDistance, GameUtil.layerGround);
                ground.layer = (int)LayerType.NAVIGATION;

                if (dest.collider == connection.destination.collider)
                {
                    connection.destinationPoint = dest.point;
                }
                else
                {
                    // The landing surface differs, so the destination only follows the object's x,
                    // keeping its old height, and the connection is disabled.
                    Vector3 destPoint = connection.destinationPoint;
                    destPoint.x = transform.position.x;
                    connection.destinationPoint = destPoint;
                    connection.activeSelf = false;
                }
            }
            else // otherwise move using the raw world position
            {
                // Off the source surface: the source point takes the raw position, the destination
                // follows x only, and the connection stays disabled until the object is back on
                // its surface.
                connection.activeSelf = false;

                connection.sourcePoint = transform.position;

                Vector3 destPoint = connection.destinationPoint;
                destPoint.x = transform.position.x;
                connection.destinationPoint = destPoint;
            }
        }
    }

    /// <summary>
    /// Returns null if no ground is near the object, nothing lies below within maxDropDistance, or
    /// either collider has no graph surface.
    /// </summary>
    public NavigationGraph.SurfaceConnection RegenerateConnection(NavigationGraph graph)
    {
        RaycastHit2D theirSource = RaycastNearPoint(transform.position, GameUtil.layerGround);

        if (theirSource.collider == null)
        {
            return null;
        }

        // The ground raycast hits so blocks vision
        theirSource.collider.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

        RaycastHit2D theirDestination = Physics2D.Raycast(transform.position, Vector2.down, maxDropDistance, GameUtil.layerGround);

        theirSource.collider.gameObject.layer = (int)LayerType.NAVIGATION;

        if (theirDestination.collider == null)
        {
            return null;
        }

        NavigationGraph.Surface source = graph.GetSurfaceFromCollider(theirSource.collider);
        if (source == null)
        {
            return null;
        }

        NavigationGraph.Surface destination = graph.GetSurfaceFromCollider(theirDestination.collider);
        if (destination == null)
        {
            return null;
        }

        connection = new NavigationGraph.SurfaceConnection(NavigationGraph.SurfaceConnection.Type.Command, source, destination);
        connection.sourcePoint = theirSource.point;
        connection.destinationPoint = theirDestination.point;

        connection.commandBlock.commands = new List<BaseController.Command>();
        connection.commandBlock.commands.Add(new BaseController.Command() {
            duration = 0.5f,
            input = InputType.JUMP,
            inputDirection = Vector2.down
        });

        // Cached so that Update reacts only to later movement.
        cachedPosition = transform.position;

        return connection;
    }

    /// <summary>
    /// Tests for overlap within 0.5 units of the point, then casts a 0.5-long ray toward the
    /// overlap to get the exact contact point.
    /// </summary>
    private RaycastHit2D RaycastNearPoint(Vector2 point, int layermask)
    {
        float radius = 0.5f;

        RaycastHit2D hit = Physics2D.CircleCast(point, radius, Vector2.zero, 0f, layermask);

        // If we hit the surface the circle cast is placed on, raycast to find the exact point of contact.
        return Physics2D.Raycast(point, (hit.point - point), radius, layermask);
    }
}
