/*
 * Turns near-vertical moves into a walk to the previous waypoint followed by a straight vertical
 * jump, and passes the current waypoint to the behaviour manager before each jump.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class JumperNPCController : NPCController
{
    protected override IEnumerator Jump(Vector2 direction)
    {
        _components.agenda.character._behaviourManager.pathfindingWaypoint = currentlyFollowing.current;
        yield return StartCoroutine(base.Jump(direction));
    }

    protected override IEnumerator MoveToCurrentNode()
    {
        var toWaypoint = (Vector2) (currentlyFollowing.current.position - CurrentPositionOnGraph());
        // Vertical test: toWaypoint (0.2, 3) gives an absolute dot of about 0.998, so the NPC
        // jumps; the absolute value covers downward moves too.
        if (Mathf.Abs(toWaypoint.y) > 0.5f && Mathf.Abs(Vector2.Dot(toWaypoint.normalized, Vector2.up)) > 0.9f)
        {
            // Steps back to read the previous node's position, then forward again so the cursor is
            // unchanged.
            currentlyFollowing.Backward();
            var lastWaypointPosition = currentlyFollowing.current.position;
            currentlyFollowing.Forward();
            yield return StartCoroutine(MoveToPosition(lastWaypointPosition, 0.01f));
            if (newPath) yield break;

            var jumpDirection = toWaypoint;
            // Zeroing x keeps only the sign of y, giving a purely up or down jump.
            jumpDirection.x = 0;
            yield return StartCoroutine(Jump(jumpDirection.normalized));
        }
        else
        {
            yield return StartCoroutine(base.MoveToCurrentNode());
        }
    }
}
