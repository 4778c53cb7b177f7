/*
 * Slides the player along a zipline touched while falling. CanExecute gates entry, and
 * ExecuteInternal snaps the rigidbody onto the line each step and sets its velocity along it. The
 * behaviour ends on a jump or once no zipline is touched.
 */
using UnityEngine;

public class PlayerZiplineBehaviour : BaseBehaviour
{
    public LayerType _ziplineLayer = LayerType.COLLIDE_PLAYER_ONLY;
    public BalanceDataProperty _slideSpeed = new BalanceDataProperty(8f);

    protected override void InitiateInternal()
    {
        // isFlying stays true for the whole slide and is cleared only in TerminateInternal.
        _manager.physicsManager.isFlying = true;
        _manager.TriggerBehaviourEvent(BehaviourEventType.PLAYER_REFRESH_DOUBLE_JUMP);
    }

    protected override void ExecuteInternal()
    {
        Zipline zipline = _manager.physicsManager.GetCurrentlyTouchingComponent<Zipline>(_ziplineLayer, true);
        if (zipline == null || controller.GetActionStart(InputType.JUMP))
        {
            Terminate();
            return;
        }
        _rbProxy.position = zipline.GetPositionOnZipline(_manager.physicsManager);
        _direction = zipline.GetZiplineDirection(_manager.physicsManager, _lastActiveDirection);
        _manager.physicsManager.ChangeVelocityInternal(_direction * (float)_slideSpeed);
    }

    protected override void TerminateInternal()
    {
        _manager.physicsManager.isFlying = false;
    }

    protected override bool AllowUpwardMomentum()
    {
        return true;
    }

    public override bool CanExecute()
    {
        // Entry needs the player airborne and not rising (velocity.y at or below zero), so moving
        // upwards past a zipline does not catch onto it.
        return !_manager.physicsManager.isGrounded && _rbProxy.velocity.y <= 0
            && _manager.physicsManager.GetCurrentlyTouchingComponent<Zipline>(_ziplineLayer, true) != null;
    }
}
