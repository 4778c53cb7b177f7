/*
 * Replaces the parent's ballistic launch with a flying move straight up or down toward the
 * pathfinding waypoint's height. While it runs, one-way platform passthrough stays on.
 * ExecuteInternal does not call the base class, so the parent's air steering and its
 * animation-based ending do not run here. The behaviour ends near or past the target height.
 */
using UnityEngine;

public class FastJumpBehaviour : CylevoJumpBehaviour
{
    public BalanceDataProperty _jumpSpeed;
    private bool _inJump;
    private float _targetPosY;
    private Vector2 _jumpDirection;
    private float _pathfindingTargetY;
    private PlayerOneWayPlatformManager _platformManager;

    protected override void EventTriggered(string eventName, string eventArg)
    {
        if (eventName == "StartJump")
        {
            _manager.physicsManager.isFlying = true;
            _platformManager.EnablePassthrough();
            _platformManager._automaticPassthrough = true;
            Vector2 targetPosition = _manager.pathfindingWaypoint == null ? Vector2.zero : (Vector2) _manager.pathfindingWaypoint.position;
            // Rising jumps aim 4 units above the waypoint and falling ones 2 units above it. For
            // example, a waypoint at y = 10 gives 14 going up and 12 going down.
            _targetPosY = _pathfindingTargetY = targetPosition.y;
            if (targetPosition.y >= _rbProxy.position.y)
            {
                _jumpDirection = Vector2.up;
                _targetPosY = targetPosition.y + 4;
            }
            else
            {
                _jumpDirection = Vector2.down;
                _targetPosY = targetPosition.y + 2;
            }
            _inJump = true;
            // The velocity is set for consistency, but while flying, ExecuteInternal moves the
            // position directly.
            _manager.physicsManager.ChangeVelocityInternal(_jumpDirection * _jumpSpeed);
        }
    }

    protected override void InitiateInternal()
    {
        base.InitiateInternal();
        // The platform manager is fetched on each start. It is only read once "StartJump" fires,
        // which happens after this.
        _platformManager = _manager.physicsManager.GetComponentInChildren<PlayerOneWayPlatformManager>();
    }

    protected override void TerminateInternal()
    {
        base.TerminateInternal();
        _manager.physicsManager.isFlying = false;
        _platformManager._automaticPassthrough = false;
        _inJump = false;
    }

    protected override void ExecuteInternal()
    {
        if (_inJump)
        {
            Vector2 target = new Vector2(_rbProxy.position.x, _targetPosY);
            // A Lerp by deltaTime closes about deltaTime of the remaining gap each frame. At 60
            // fps that is roughly one sixtieth, so the approach slows as it nears the target.
            _rbProxy.position = Vector2.Lerp(_rbProxy.position, target, Time.deltaTime);
            // Ends within 2 units of the target or once the target height is reached or passed in
            // the jump's direction.
            if (Vector2.Distance(_rbProxy.position, target) <= 2 || (_jumpDirection == Vector2.up && _rbProxy.position.y >= _targetPosY) || (_jumpDirection == Vector2.down && _rbProxy.position.y <= _targetPosY))
            {
                Terminate();
            }
        }
    }
}
