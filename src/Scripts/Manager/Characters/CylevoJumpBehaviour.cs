/*
 * Runs an NPC-style jump that begins and ends with animation events. The start clip's "StartJump"
 * event launches the body. The impulse is sized from how high the pathfinding waypoint sits above
 * the feet. Awake measures how long the end clip takes to reach its "Apex" frame. ExecuteInternal
 * uses that time to switch to the end clip while still rising, and ends the behaviour on landing.
 * If the start clip finishes with no launch, the behaviour ends too. Priority is raised to
 * _priorityWhenUsed while the jump runs and restored on exit.
 */
using FMODUnity;
using UnityEngine;

public class CylevoJumpBehaviour : PlayerAirBehaviour
{
    public BehaviourAnimation _endAnimation;
    private BehaviourAnimation _startAnimation;
    private float _endTransitionTime;
    private bool _isJumping;
    public int _priorityWhenUsed = 8;
    protected int _initialPriority;

    protected override void Awake()
    {
        base.Awake();
        _startAnimation = _animation;
        tk2dSpriteAnimationClip endClip = _animator.GetClipById(_endAnimation.clipId);
        _endTransitionTime = 0f;
        // Frames before the "Apex" event are counted and divided by fps to give seconds. For
        // example, Apex on frame 6 of a 12 fps clip gives 0.5 s. With no Apex event, the whole
        // clip length is used.
        for (int i = 0; i < endClip.frames.Length; i++)
        {
            if (endClip.frames[i].eventInfo == "Apex")
            {
                break;
            }
            _endTransitionTime++;
        }

        _endTransitionTime /= endClip.fps;
        _initialPriority = _priority;
    }

    protected override void ExecuteInternal()
    {
        base.ExecuteInternal();
        if (_isJumping)
        {
            if (_animation == _endAnimation && _manager.physicsManager.isGrounded && _manager.physicsManager.velocity.y <= 0)
            {
                Terminate();
            }
            else if (_rbProxy.velocity.y <= _manager.physicsManager.activeGravity * _endTransitionTime)
            {
                _animation = _endAnimation;
            }
        }
        else if (_animation == _startAnimation && _animator.CurrentFrame >= _animator.CurrentClip.frames.Length - 1)
        {
            Terminate();
        }
    }

    protected override void InitiateInternal()
    {
        // Horizontal input picks the jump direction. With no horizontal input, the previous facing
        // is kept.
        if (controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x != 0)
        {
            _direction = controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL);
        }
        else
        {
            _direction = _lastActiveDirection;
        }
        _animation = _startAnimation;
        _restartAnim = true;
        _isJumping = false;
        _priority = _priorityWhenUsed;
        base.InitiateInternal();
    }

    protected override void TerminateInternal()
    {
        _priority = _initialPriority;
        base.TerminateInternal();
    }

    public override bool CanExecute()
    {
        // A jump needs the jump press, the body on the ground and not rising. Pressing down while
        // standing on a passthrough platform blocks it.
        return controller.GetActionStart(InputType.JUMP) && _manager.physicsManager.isGrounded && _rbProxy.velocity.y <= 0 && ((controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y >= 0) || !_manager.physicsManager.isStandingOnPassthrough);
    }

    protected override void EventTriggered(string eventName, string eventArg)
    {
        if (eventName == "StartJump")
        {
            _isJumping = true;
            
            // With no waypoint the target height is 0.
            Vector2 targetPosition = _manager.pathfindingWaypoint == null ? Vector2.zero : (Vector2) _manager.pathfindingWaypoint.position;
            
            float yDiff = targetPosition.y - _rbProxy.groundPosition.y;
            if (yDiff > 0f)
            {
                // Two extra units are added to the height so the jump rises past the target. Then
                // v = sqrt(2·g·h) gives the launch speed for that peak. For example, a 3-unit
                // difference gives h = 5, and with g·scale = 20 the speed is sqrt(200), about
                // 14.1.
                yDiff += 2f;
                float initialVelocity = Mathf.Sqrt(2 * GameConst.WORLD_GRAVITY * _rbProxy.gravityScale * yDiff);
                _manager.physicsManager.ApplyInternalImpulse(new Vector2(0f, initialVelocity));
            }
        }
    }
}
