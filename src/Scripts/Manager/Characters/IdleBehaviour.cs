/*
 * Idle behaviour that zeroes its direction when it starts. After any animation completes, it goes
 * back to the animation it had at Awake, so a transition animation plays only once.
 */
using UnityEngine;

public class IdleBehaviour : BaseBehaviour
{
    private BehaviourAnimation _mainAnimation;

    protected override void Awake()
    {
        base.Awake();
        _mainAnimation = _animation;
    }

    protected override void InitiateInternal()
    {
        _isTransitionAnim = false;
        _direction = Vector2.zero;
    }

    protected override void TerminateInternal()
    {
        _isTransitionAnim = false;
    }

    protected override void AnimationComplete()
    {
        _isTransitionAnim = false;
        _animation = GetMainAnimation();
        base.AnimationComplete();
    }

    protected BehaviourAnimation GetMainAnimation()
    {
        return _mainAnimation ?? _animation;
    }

    public override bool CanTurn()
    {
        // Turning is refused while the turn animation is the current clip.
        return base.CanTurn() && (_animator == null || _animator.CurrentClip == null || _animator.CurrentClip.name != _turnAnimationName);
    }
}
