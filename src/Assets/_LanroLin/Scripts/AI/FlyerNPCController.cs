/*
 * Moves an NPC along navigation-graph waypoints, flying when a node cannot be reached by walking
 * on the same surface. For a flight, FlyToCurrentNode holds the FLY virtual action, sets the
 * platform manager to pass through platforms and ignore level bounds, and steers toward the node
 * every frame. Once the NPC is moving, it also switches a sorting group to the "Foreground" layer.
 * The sorting layer it replaces is cached in fields shared with OnDisable, so whichever of the two
 * runs first puts the layer back and clears the cache.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlyerNPCController : NPCController
{
    /// <summary>
    /// Vertical offset added to the feet position to get the point used for flight distance checks;
    /// with feet at y = 3 the flying position is y = 2.9.
    /// </summary>
    public static float FlyingOverUnderShoot = -0.1f;

    public PlayerOneWayPlatformManager platformManager;

    public UnityEngine.Rendering.SortingGroup sortingGroupToAdjust;
    /// <summary>
    /// Null means nothing is cached, and it doubles as the flag for whether the sorting group is
    /// currently overridden.
    /// </summary>
    private string _cachedSortingLayer;
    private bool _cachedSortingGroupEnabled;

    protected override void OnDisable()
    {
        base.OnDisable();
        // Undoes everything FlyToCurrentNode may have left set if the component is disabled
        // mid-flight.
        ReleaseVirtualAction(InputType.FLY);
        platformManager._ignoreAllLevelBound = false;
        platformManager._automaticPassthrough = false;

        // Restores the sorting group only when a value was cached; clearing the cache lets the
        // next flight cache again.
        if (sortingGroupToAdjust != null && _cachedSortingLayer != null)
        {
            sortingGroupToAdjust.sortingLayerName = _cachedSortingLayer;
            sortingGroupToAdjust.enabled = _cachedSortingGroupEnabled;
            _cachedSortingLayer = null;
        }
    }

    protected override IEnumerator NavigateToNextWaypoint()
    {
        // Teleport connections are not flown: the NPC moves to the connection's source point with
        // a tight 0.001 accuracy, stops if a new path arrived, then opens the door.
        if (currentlyFollowing.current.incomingConnection != null &&
            currentlyFollowing.current.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Teleport)
        {
            yield return StartCoroutine(MoveToPosition(currentlyFollowing.current.incomingConnection.sourcePoint, 0.001f));
            if (newPath) yield break;
            yield return StartCoroutine(OpenDoor());
        }
        else
        {
            // Walks instead of flying when the node is less than 5 units away vertically and lies
            // on the same surface as the previous node; 3 units up on that surface walks, 6 units
            // up flies.
            if (Mathf.Abs((currentlyFollowing.current.position - CurrentPositionOnGraph()).y) < 5f &&
                currentlyFollowing.previous != null &&
                ReferenceEquals(currentlyFollowing.current.surface, currentlyFollowing.previous.surface))
            {
                yield return StartCoroutine(MoveToCurrentNode());
            }
            else
            {
                yield return StartCoroutine(FlyToCurrentNode());
            }
        }
    }

    public Vector3 CurrentFlyingPosition() {
        return (Vector3)_components.physicsManager.feetPosition + new Vector3(0, FlyingOverUnderShoot, 0);
    }

    /// <summary>
    /// Reused for overlap queries; results beyond its 10 slots are not stored.
    /// </summary>
    private Collider2D[] colliderBuffer = new Collider2D[10];
    protected virtual IEnumerator FlyToCurrentNode()
    {
        // Zero direction during takeoff, then two fixed steps so the flight starts straight before
        // steering.
        PressVirtualAction(InputType.FLY);
        SetVirtualDirection(Vector2.zero);

        /* wait for the fly to start, it'll look weird as it might not take off straight */
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();

        var toWaypoint = currentlyFollowing.current.position - CurrentFlyingPosition();
        // Captured once after takeoff; the overshoot loop below compares against it.
        var originalDirection = toWaypoint.normalized;

        platformManager._automaticPassthrough = true;
        platformManager._ignoreAllLevelBound = true;

        FullStop();
        while (!newPath && Vector2.Distance(CurrentFlyingPosition(), currentlyFollowing.current.position) > _parameters.waypointAccuracy)
        {
            /* if flying and moving, put it over static objects */
            if (_cachedSortingLayer == null && sortingGroupToAdjust != null && _components.physicsManager.currentVelocity.magnitude > 0.5f)
            {
                _cachedSortingLayer = sortingGroupToAdjust.sortingLayerName;
                _cachedSortingGroupEnabled = sortingGroupToAdjust.enabled;

                sortingGroupToAdjust.sortingLayerName = "Foreground";
                sortingGroupToAdjust.enabled = true;
            }

            toWaypoint = currentlyFollowing.current.position - CurrentFlyingPosition();
            SetVirtualDirection(toWaypoint);
            yield return null;
        }

        toWaypoint = currentlyFollowing.current.position - CurrentFlyingPosition();
        // Keeps steering while the unnormalized remaining vector still points along the original
        // direction. With original (1,0), a remaining (0.05,0) gives 0.05 < 0.1 and ends the loop.
        // This runs even if the first loop ended because of a new path.
        while (Vector2.Dot(toWaypoint, originalDirection) >= 0.1f)
        {
            yield return null;
            toWaypoint = currentlyFollowing.current.position - CurrentFlyingPosition();
            SetVirtualDirection(toWaypoint);
        }

        // Direction is zeroed immediately and the NPC stopped before flight state is undone.
        SetVirtualDirectionImmediate(Vector2.zero);
        FullStop();

        if (sortingGroupToAdjust != null && _cachedSortingLayer != null)
        {
            sortingGroupToAdjust.sortingLayerName = _cachedSortingLayer;
            sortingGroupToAdjust.enabled = _cachedSortingGroupEnabled;
            _cachedSortingLayer = null;
        }

        platformManager._ignoreAllLevelBound = false;
        platformManager._automaticPassthrough = false;
        ReleaseVirtualAction(InputType.FLY);

        // At a path end or before a teleport, the NPC casts 1 unit down from just above the node
        // against level-bound and passthrough layers. It snaps its feet to the hit and disables
        // passthrough on that collider so it lands on it.
        if (currentlyFollowing.next == null || (currentlyFollowing.next.incomingConnection != null && currentlyFollowing.next.incomingConnection.type == NavigationGraph.SurfaceConnection.Type.Teleport))
        {
            var hit2D = Physics2D.Raycast(((Vector2)currentlyFollowing.current.position) + new Vector2(0, 0.01f), Vector2.down, 1.0f, (1 << (int)LayerType.LEVEL_BOUND) | (1 << (int)LayerType.PASSTHROUGH));
            if (hit2D.collider != null)
            {
                _components.physicsManager.feetPosition = hit2D.point;
                platformManager.DisablePassthrough(hit2D.collider);
            }
        }

        // With z-layer overrides, it looks for a CharacterLayerZoneTransitionEnter among the
        // overlapping colliders, triggers included. If there is none, the body collider is
        // switched off and on again.
        if (_components.physicsManager.HasZLayerOverrides())
        {
            var filter = new ContactFilter2D();
            filter.SetLayerMask(134217728);
            filter.useTriggers = true;
            var count = _components.physicsManager._bodyCollider.OverlapCollider(filter, colliderBuffer);
            var inLayerChanger = false;
            for (var i = 0; i < count; i++)
            {
                if (colliderBuffer[i].GetComponent<CharacterLayerZoneTransitionEnter>())
                {
                    inLayerChanger = true;
                }
            }

            if (!inLayerChanger)
            {
                _components.physicsManager._bodyCollider.enabled = false;
                _components.physicsManager._bodyCollider.enabled = true;
            }
        }
    }
}
