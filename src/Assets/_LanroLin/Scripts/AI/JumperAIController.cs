/*
 * Drives a jumping AI on top of AIController's steering. It steps the base coroutine by hand each
 * frame and then decides two things: whether to jump, exposed as the JUMP action through
 * GetActionStart and GetAction, and whether to drop through one-way platforms. Awake finds the
 * physics, platform and behaviour managers from the parent Rigidbody2D before base.Awake runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class JumperAIController : AIController
{
    PhysicsManager _physicsManager;
    PlayerOneWayPlatformManager _platformManager;
    protected override Pathfinder pathfinder => GameUtil.PathfinderManager.JumpingPathfinder;
    bool _shouldJump;
    private BehaviourManager _behaviourManager;

    protected override void Awake()
    {
        _physicsManager = GetComponentInParent<Rigidbody2D>().GetComponentInChildren<PhysicsManager>();
        _platformManager = _physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
        _behaviourManager = _physicsManager.GetComponentInChildren<BehaviourManager>();
        base.Awake();
    }

    protected override IEnumerator AiCoroutine()
    {
        var baseAiCoroutine = base.AiCoroutine();
        while (true)
        {
            // Advances the base coroutine exactly one step per frame; whatever it yields is
            // discarded.
            baseAiCoroutine.MoveNext();

            if (_aiDirection != Vector2.zero)
            {
                // Jumps only when steering is mostly upward and the waypoint is 2 to 800 units
                // above; aiDirection.y 0.9 with toWaypoint.y 5 jumps.
                _shouldJump = _aiDirection.y > 0.8f && _toWaypoint.y > 2 && _toWaypoint.y < 800;
            }
            else
            {
                _shouldJump = false;
            }

            if (_shouldJump)
            {
                // While jumping, aims straight from the proximity center at the waypoint and hands
                // that point to the behaviour manager.
                _aiDirection = (currentWaypointPosition - (Vector2) _pathfindingWaypointProximityCenter.position).normalized;
                _behaviourManager.behaviourTarget = currentWaypointPosition;
            }

            // Drops through platforms when the waypoint is 3 to 800 units below and a navigation
            // collider lies within 100 units under a point one unit beneath the feet; otherwise
            // passthrough is turned off.
            if (_toWaypoint.y < -3 && _toWaypoint.y > -800)
            {
                if (Physics2D.Raycast(_physicsManager.feetPosition + Vector2.down, Vector2.down, 100, 1 << (int)LayerType.NAVIGATION).collider != null)
                {
                    _platformManager._automaticPassthrough = true;
                }
                else
                {
                    _platformManager._automaticPassthrough = false;
                }
            }
            else
            {
                _platformManager._automaticPassthrough = false;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Start and held both report _shouldJump, so the jump stays pressed for as long as the flag is
    /// set.
    /// </summary>
    public override bool GetActionStart(InputType inputType)
    {
        if (inputType == InputType.JUMP)
        {
            return _shouldJump;
        }

        return base.GetActionStart(inputType);
    }

    public override bool GetAction(InputType inputType)
    {
        if (inputType == InputType.JUMP)
        {
            return _shouldJump;
        }

        return base.GetAction(inputType);
    }

    protected override bool IsCloseToWaypointPoint(Vector2 waypointsDirection, Vector2 toWaypoint, float distanceToWaypoint)
    {
        /* jumping up needs precise control */
        if (waypointsDirection.y > 0.1f)
        {
            // When the path heads upward (y > 0.1), the waypoint must still be above; toWaypoint.y
            // of -0.2 is never close, even within distance.
            return toWaypoint.y > 0 && base.IsCloseToWaypointPoint(waypointsDirection, toWaypoint, distanceToWaypoint);
        }
        return base.IsCloseToWaypointPoint(waypointsDirection, toWaypoint, distanceToWaypoint);
    }
}
