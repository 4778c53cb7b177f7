/*
 * Movement behaviour that waits for any transition animation to finish. After that, each frame it
 * sets the velocity to direction times speed, and it stops once the direction is zero.
 */
using UnityEngine;

public class MoveBehaviour : BaseBehaviour
{
    public BalanceDataProperty _speed = new BalanceDataProperty(5f);

    protected bool _startMoving;

    protected override void InitiateInternal()
    {
        _startMoving = false;
    }

    protected override void ExecuteInternal()
    {
        if (!_startMoving && !_isTransitionAnim)
        {
            _startMoving = true;
        }
        if (!_startMoving)
        {
            base.ExecuteInternal();
            return;
        }
        Vector2 velocity = ModifyMoveVelcoity(_direction * (float)_speed);
        if (!AllowUpwardMomentum())
        {
            // Upward speed is cut to zero unless the subclass allows upward momentum; falling
            // speed is kept.
            velocity.y = Mathf.Min(velocity.y, 0f);
        }
        _manager.physicsManager.ChangeVelocityInternal(velocity);
        if (_direction == Vector2.zero)
        {
            Terminate();
        }
    }

    protected override void TerminateInternal()
    {
        _startMoving = false;
    }

    protected override void AnimationComplete()
    {
        _isTransitionAnim = false;
        base.AnimationComplete();
    }

    protected virtual Vector2 ModifyMoveVelcoity(Vector2 velocity)
    {
        return velocity;
    }

    public override bool CanExecute()
    {
        // A zero direction means there is nothing to move, so the behaviour cannot start.
        return base.CanExecute() && _direction != Vector2.zero;
    }
}
