/*
 * Defines a Command-type surface connection between the ground near startLocation and the ground
 * near intendedEndLocation, carrying the commandBlock an agent runs to cross it.
 * RegenerateConnection builds the connection from the graph surfaces under both points and caches
 * the two positions. When updateConnectionPositions is set, Update moves the connection's
 * endpoints after either transform moves. Enabling or disabling the component toggles the
 * connection's activeSelf, and OnValidate rebuilds commandBlock from the commands list.
 */
using static Pathfinder;
using UnityEngine;

public class CommandNode : MonoBehaviour, NavigationGraph.IExternalSurfaceConnection
{
    public Transform startLocation;
    public Transform intendedEndLocation;
    public bool updateConnectionPositions;

    [HideInInspector] public System.Collections.Generic.List<ControlNode.Command> commands;
    public BaseController.CommandBlock commandBlock;

    private Vector3 cachedStartLocation;
    private Vector3 cachedEndLocation;
    private NavigationGraph.SurfaceConnection connection;

    private void Update()
    {
        if (updateConnectionPositions && connection != null)
        {
            if (cachedStartLocation != startLocation.position)
            {
                // The connection's source surface is never reassigned here, only its point; the
                // contact point is used only while the start still touches that surface's
                // collider.
                RaycastHit2D start = RaycastNearPoint(startLocation.position, GameUtil.layerGround);

                // If we are still connected to the same surface, don't change it
                if (start.collider == connection.source.collider)
                {
                    connection.sourcePoint = start.point;
                }
                else // otherwise move using the raw world position
                {
                    connection.sourcePoint = startLocation.position;
                }

                cachedStartLocation = startLocation.position;
            }

            // Handled like the start point, but against the destination collider.
            if (cachedEndLocation != intendedEndLocation.position)
            {
                RaycastHit2D end = RaycastNearPoint(intendedEndLocation.position, GameUtil.layerGround);

                // If we are still connected to the same surface, don't change it
                if (end.collider == connection.destination.collider)
                {
                    connection.destinationPoint = end.point;
                }
                else // otherwise move using the raw world position
                {
                    connection.destinationPoint = intendedEndLocation.position;
                }

                cachedEndLocation = intendedEndLocation.position;
            }
        }
    }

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

    /// <summary>
    /// Returns null when either point has no graph surface under it, leaving any earlier connection
    /// stored. The positions are cached so that Update only re-snaps after a transform actually
    /// moves.
    /// </summary>
    public NavigationGraph.SurfaceConnection RegenerateConnection(NavigationGraph graph)
    {
        RaycastHit2D start = RaycastNearPoint(startLocation.position, GameUtil.layerGround);
        RaycastHit2D end = RaycastNearPoint(intendedEndLocation.position, GameUtil.layerGround);

        NavigationGraph.Surface source = graph.GetSurfaceFromCollider(start.collider);
        if (source == null)
        {
            return null;
        }

        NavigationGraph.Surface destination = graph.GetSurfaceFromCollider(end.collider);
        if (destination == null)
        {
            return null;
        }

        connection = new NavigationGraph.SurfaceConnection(NavigationGraph.SurfaceConnection.Type.Command, source, destination);
        connection.sourcePoint = start.point;
        connection.destinationPoint = end.point;
        connection.commandBlock = commandBlock;

        cachedStartLocation = startLocation.position;
        cachedEndLocation = intendedEndLocation.position;

        return connection;
    }

    /// <summary>
    /// The circle cast has zero direction and distance, so it only tests for overlap within 0.5
    /// units of the point. The follow-up ray, also 0.5 long, aims from the point toward that
    /// overlap to get a contact point on the collider itself.
    /// </summary>
    private RaycastHit2D RaycastNearPoint(Vector2 point, int layermask)
    {
        float radius = 0.5f;

        RaycastHit2D hit = Physics2D.CircleCast(point, radius, Vector2.zero, 0f, layermask);

        // If we hit the surface the circle cast is placed on, raycast to find the exact point of contact.
        return Physics2D.Raycast(point, (hit.point - point), radius, layermask);
    }

    /// <summary>
    /// Copies each inspector command's duration, input and direction into commandBlock, replacing
    /// what it held; it returns early only when there is no list and the block is already empty.
    /// </summary>
    private void OnValidate()
    {
        if (GameUtil.ShouldCancelOnValidate(this, this.gameObject))
        {
            return;
        }

        if (commands == null && commandBlock.commands.Count == 0)
        {
            return;
        }

        commandBlock.commands.Clear();
        foreach (ControlNode.Command command in commands)
        {
            var cmd = new BaseController.Command();
            cmd.duration            = command.duration;
            cmd.input               = command.input;
            cmd.inputDirection      = command.inputDirection;

            commandBlock.commands.Add(cmd);
        }
    }
}
