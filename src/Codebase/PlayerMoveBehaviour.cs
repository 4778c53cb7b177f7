/*
 * Chooses and switches the player's ground-movement animations around the movement handled by
 * MoveBehaviour. On start it picks an entry animation, a turn animation or the loop. A matching
 * override for the previous behaviour's animation replaces the entry animation unless this
 * behaviour ended under 0.05 s ago. While a transition animation plays, _startMoving stays false
 * until a "StartMoving" event or the animation's completion switches to the main animation. During
 * execution, input that opposes the facing or the velocity switches to the turn animation, and
 * random alternatives play on a timer. The horizontal input direction is refreshed from managed
 * updates, CanExecute and every execute step, and the update manager tracks the behaviour only
 * while it is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerMoveBehaviour : MoveBehaviour {
    [Tooltip("Animation wih a priority under 0 will be more important than the turn animation")]
    //Animations
    public List<AnimationOverride> _inAnimationOverrides = new List<AnimationOverride>();
    [Tooltip("Similar to idle breaks: Will randomly play any of these animations when moving")]
    public List<BehaviourAnimation> _randomAlternativeInAnimations = new List<BehaviourAnimation>();
    public float _alternativeAnimMin = 5.0f;
    public float _alternativeAnimMax = 10.0f;

    public BehaviourAnimation _inAnimation;
    public BehaviourAnimation _loopAnimation;
    public BehaviourAnimation _changeDirectionAnimation;

    public bool _playInAnimationBeforeTurn;
    public bool _stallOnTurnFirstFrame;

    bool _blockLeftInput;

    private float _lastExecutionTime;
    private float _alternativeAnimationTimer;

    protected override void InitiateInternal() {
        base.InitiateInternal();

        _alternativeAnimationTimer = UnityEngine.Random.Range(_alternativeAnimMin, _alternativeAnimMax);

        // A flipped sprite counts as facing left, stored as (-1, -1), otherwise (1, 1); only the x
        // sign is used later.
        _lastActiveDirection = _sprite.FlipX ? -Vector2.one : Vector2.one;

        _manager.physicsManager._snapToGround = true;
        _manager.physicsManager.isFlying = false;

        // A quick re-entry, ending and restarting within 0.05 s, skips the overrides and falls
        // back to _inAnimation.
        bool hasCooledDown = Time.timeSinceLevelLoad - _lastExecutionTime > 0.05f;

        AnimationOverride animationOverride = null;
        if (hasCooledDown && _manager._lastBehaviour != null) {
            animationOverride = _inAnimationOverrides.Find(p => p.fromAnimation == _manager._lastBehaviour._animation);
        }

        BehaviourAnimation animationToPlay = animationOverride != null ? animationOverride.overrideAnimation : _inAnimation;

        // Transition path: returning here leaves _startMoving false, so movement waits for the
        // "StartMoving" event or AnimationComplete.
        if (_playInAnimationBeforeTurn && animationToPlay != null) {
            if (animationToPlay != _loopAnimation) {
                _animation = animationToPlay;
                _isTransitionAnim = true;
                return;
            } else {
                _animation = _loopAnimation;
                _startMoving = true;
                return;
            }
        }

        _startMoving = true;

        // Zero input counts as facing right, so with last direction x = -1 and no input this still
        // reads as a turn.
        if (_direction.x < 0 && _lastActiveDirection.x >= 0 || _direction.x >= 0 && _lastActiveDirection.x < 0) {
            // An override with priority below 0 takes precedence over the turn animation.
            if (animationOverride == null || animationOverride.priority >= 0) {
                _animation = _changeDirectionAnimation;
                return;
            }
        }

        if (animationToPlay != null) {
            _animation = animationOverride != null ? animationOverride.overrideAnimation : _inAnimation;
        } else {
            _animation = _loopAnimation;
        }
    }

    protected override void EventTriggered(string eventName, string eventArg) {
        // Only the first "StartMoving" event per start has an effect, since _startMoving is then
        // true.
        if (!_startMoving && eventName == "StartMoving") {
            _startMoving = true;

            _isTransitionAnim = false;
            _lastActiveDirection = _sprite.FlipX ? -Vector2.one : Vector2.one;
            _animation = GetMainAnimation();
        }
        base.EventTriggered(eventName, eventArg);
    }

    protected override void OnEnable() {
        GameUtil.UpdateManager.RegisterPlayerMoveBehaviour(this);
        base.OnEnable();
    }

    protected override void OnDisable() {
        GameUtil.UpdateManager.UnregisterPlayerMoveBehaviour(this);
        base.OnDisable();
        // Ends an ongoing execution when the component is disabled, so the physics flags are
        // reset.
        if (_isExecuting) {
            Terminate();
        }
    }

    protected override void ExecuteInternal() {
        UpdateDirection();

        if (_stallOnTurnFirstFrame) {
            // The dot falls below -0.25 when input and velocity differ by more than about 104
            // degrees; a zero velocity normalizes to zero and never triggers this.
            if (Vector2.Dot(_direction.normalized, _rbProxy.velocity.normalized) < -0.25f && !_isTransitionAnim) {
                if (_animation == _changeDirectionAnimation) {
                    // Re-selecting the turn animation while it already plays would not restart it,
                    // so a restart is requested.
                    _restartAnim = true;
                }
                _animation = _changeDirectionAnimation;
            }
        } else {
            if (((_sprite.FlipX && _direction.x > 0) || (!_sprite.FlipX && _direction.x < 0)) && !_isTransitionAnim) {
                // play an animation to turn the character around
                if (_animation == _changeDirectionAnimation) {
                    _restartAnim = true;
                }
                _animation = _changeDirectionAnimation;
            } else if (_randomAlternativeInAnimations.Count > 0 && !_isTransitionAnim && _alternativeAnimationTimer > 0) {
                _alternativeAnimationTimer -= Time.deltaTime;

                if (_alternativeAnimationTimer <= 0) {
                    int randomInt = UnityEngine.Random.Range(0, _randomAlternativeInAnimations.Count);
                    _animation = _randomAlternativeInAnimations[randomInt];
                    _alternativeAnimationTimer = UnityEngine.Random.Range(_alternativeAnimMin, _alternativeAnimMax);
                }
            }
        }
        base.ExecuteInternal();
    }

    protected override void TerminateInternal() {
        _manager.physicsManager._snapToGround = false;
        _lastExecutionTime = Time.timeSinceLevelLoad;
        base.TerminateInternal();
    }

    public void ManagedUpdate() {
        UpdateDirection();
    }

    protected virtual void UpdateDirection() {
        // Only the horizontal input is kept, so after normalizing x is -1, 0 or 1.
        _direction = new Vector2(controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).x, 0);
        if (_direction.sqrMagnitude != 0) {
            _direction.Normalize();
        }

        if (_blockLeftInput) {
            if (_direction.x < 0) {
                _direction.x = 0;
            }
        }
    }

    /// <summary>
    /// Completion order: a finished transition goes to the main animation and starts movement, a
    /// turn goes to the loop, and any other non-loop animation, such as a random alternative,
    /// returns to the main animation. Only a finished loop reaches the base handling.
    /// </summary>
    protected override void AnimationComplete() {
        if (_isTransitionAnim) {
            _isTransitionAnim = false;
            _lastActiveDirection = _sprite.FlipX ? -Vector2.one : Vector2.one;
            _animation = GetMainAnimation();
            _startMoving = true;
        } else if (_animation == _changeDirectionAnimation) {
            _animation = _loopAnimation;
        } else {
            if (_animation != _loopAnimation) {
                _animation = GetMainAnimation();
            } else {
                base.AnimationComplete();
            }
        }
    }

    private BehaviourAnimation GetMainAnimation() {
        // The turn test matches the one used on start, comparing current input with the facing
        // captured when the transition ended.
        if (_direction.x < 0 && _lastActiveDirection.x >= 0 || _direction.x >= 0 && _lastActiveDirection.x < 0) {
            return _changeDirectionAnimation;
        } else {
            return _loopAnimation;
        }
    }

    public override bool CanExecute() {
        UpdateDirection();
        return base.CanExecute();
    }

    public override bool CanTurn() {
        return _changeDirectionAnimation.clipId == -1; //If this animation does not exist, just turn around
    }

    public void ToggleLeftInput(bool state) {
        // Passing false blocks left input and passing true allows it again.
        _blockLeftInput = !state;
    }
}
