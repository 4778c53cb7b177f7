/*
 * Plays conversation animations for a character in a conversation and keeps it facing the
 * behaviour target. Each frame it asks the parent character's conversation manager for an
 * animation override, or on entry for the expression on the next line. It falls back to the main
 * animation when no clip has that name. Animator events drive two flags: one records that an
 * expression clip has played, so a matching "_to_Idle" clip can follow it; the other records that
 * the turn clip has finished. When a turn is in progress and the transition option is set, the
 * behaviour holds the current clip until the turn completes.
 */
using System;
using FMODUnity;
using UnityEngine;

public class ConverseBehaviour : IdleBehaviour
{
    public bool _playTransitionAnimationAfterTurn;
    private ConversationManager _conversationManager;

    private BehaviourAnimation _overrideAnimation = new BehaviourAnimation();
    private string _lastPlayedOverride;
    private bool _playedExpressionAnimation;
    private bool _waitingForTurn;
    private bool _turnDone;

    protected override void Awake()
    {
        // A clip id of -1 means none was assigned, so the clip named "Conversation" becomes the
        // default.
        if (_animation.clipId == -1)
        {
            _animation.clipId = _animator.Library.GetClipIdByName("Conversation");
        }

        _conversationManager = GetComponentInParent<Character>()._conversationManager;
        base.Awake();
    }

    protected override void InitiateInternal()
    {
        // These handlers are removed in TerminateInternal, so subscriptions do not build up across
        // conversations.
        _animator.AnimationCompleted += OnAnimationCompleted;
        _animator.NewAnimationStarted += OnAnimationStarted;
        _playedExpressionAnimation = false;
        _lastPlayedOverride = string.Empty;
        _waitingForTurn = false;
        _turnDone = false;
        // If the animator is still playing the turn clip, that clip is kept as the animation so
        // the turn is not cut off. The override choice is then deferred to ExecuteInternal once
        // _turnDone is set.
        if (_playTransitionAnimationAfterTurn && _animator.CurrentClip.name == _turnAnimationName)
        {
            _waitingForTurn = true;
            _animation = new BehaviourAnimation();
            _animation.clipId = _manager._animator.Library.GetClipIdByName(_manager._animator.CurrentClip.name);
        }


        if (!_playTransitionAnimationAfterTurn || !_waitingForTurn)
        {
            base.InitiateInternal();
            // _lastPlayedOverride was just cleared, so any non-empty override is applied on entry.
            if (_conversationManager.conversationAnimationOverride != "")
            {
                if (_lastPlayedOverride != _conversationManager.conversationAnimationOverride)
                {
                    _overrideAnimation.clipId =
                        _animator.Library.GetClipIdByName(_conversationManager.conversationAnimationOverride);
                    _animation = _overrideAnimation.clipId != -1 ? _overrideAnimation : GetMainAnimation();
                }
            }
            else
            {
                string overrideExpressionAnimation =
                    _conversationManager.GetSpiritExpressionAtLine(0, _conversationManager.currentNextConversation);
                if (!string.IsNullOrEmpty(overrideExpressionAnimation))
                {
                    _overrideAnimation.clipId = _animator.Library.GetClipIdByName(overrideExpressionAnimation);
                    _animation = _overrideAnimation.clipId != -1 ? _overrideAnimation : GetMainAnimation();
                }
                else
                {
                    base.InitiateInternal();
                }
            }
        }

        // The character faces the conversation target from the first frame, before ExecuteInternal
        // runs.
        _lastActiveDirection = (_manager.behaviourTarget - _rbProxy.position).normalized;
    }
    
    protected override void TerminateInternal()
    {
        base.TerminateInternal();
        _animator.AnimationCompleted -= OnAnimationCompleted;
        _animator.NewAnimationStarted -= OnAnimationStarted;
    }

    protected override void ExecuteInternal()
    {
        base.ExecuteInternal();
        // Facing is recomputed every frame, so the character follows a target that moves during
        // the conversation.
        _direction = (_lastActiveDirection = (_manager.behaviourTarget - _rbProxy.position).normalized);

        // Override handling is skipped while waiting for an unfinished turn. It resumes once the
        // turn clip completes, or right away when no turn was pending.
        if (!_playTransitionAnimationAfterTurn || !_waitingForTurn || _turnDone)
        {
            if (_conversationManager.conversationAnimationOverride != "")
            {
                if (_lastPlayedOverride != _conversationManager.conversationAnimationOverride)
                {
                    _overrideAnimation.clipId =
                        _animator.Library.GetClipIdByName(_conversationManager.conversationAnimationOverride);
                    _animation = _overrideAnimation.clipId != -1 ? _overrideAnimation : GetMainAnimation();
                    _lastPlayedOverride = _conversationManager.conversationAnimationOverride;
                    // A transition-back override is remembered as "Expression_Idle". For example,
                    // an override "Expression_Happy_to_Idle" is stored that way, so later checks
                    // see an expression name that does not end in "_to_Idle".
                    if (_lastPlayedOverride.EndsWith("_to_Idle"))
                        _lastPlayedOverride = "Expression_Idle";
                }
            }
            else if (_lastPlayedOverride.StartsWith("Expression") && !_lastPlayedOverride.EndsWith("_to_Idle") &&
                     _playedExpressionAnimation)
            {
                // When the override has cleared after an expression clip actually started, the
                // clip named after it plus "_to_Idle" plays once. For example, "Expression_Happy"
                // becomes "Expression_Happy_to_Idle". The flag is then cleared so it does not
                // repeat.
                string overrideAnimation = _lastPlayedOverride + "_to_Idle";
                _overrideAnimation.clipId = _animator.Library.GetClipIdByName(overrideAnimation);
                _animation = _overrideAnimation.clipId != -1 ? _overrideAnimation : GetMainAnimation();
                _lastPlayedOverride = overrideAnimation;
                _playedExpressionAnimation = false;
            }
            else if (_waitingForTurn)
            {
                // After a turn with no override, the regular entry setup that was deferred in
                // InitiateInternal runs now.
                base.InitiateInternal();
            }

            if (_waitingForTurn)
            {
                _waitingForTurn = false;
            }
        }

        // The behaviour ends as soon as neither conversation flag is set on the manager.
        if (!_manager.HasBehaviourFlags(BehaviourFlag.CONVERSATION) &&
            !_manager.HasBehaviourFlags(BehaviourFlag.CONVERSATION_CAT))
        {
            Terminate();
        }
    }

    public void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // When an expression's return-to-idle clip finishes, the behaviour goes back to the main
        // conversation animation.
        if (clip.name.StartsWith("Expression_") && clip.name.EndsWith("to_Idle"))
        {
            _animation = GetMainAnimation();
        }

        if (_playTransitionAnimationAfterTurn && clip.name == _turnAnimationName)
        {
            _turnDone = true;
        }
    }

    public void OnAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Only the expression clips themselves arm the return-to-idle step; the "to_Idle" clips do
        // not.
        if (clip.name.StartsWith("Expression_") && !clip.name.EndsWith("to_Idle"))
        {
            _playedExpressionAnimation = true;
        }
    }

    protected override float GetDeccelerationSpeed()
    {
        return 250;
    }

    public override bool CanExecute()
    {
        return base.CanExecute() && (_manager.HasBehaviourFlags(BehaviourFlag.CONVERSATION) || _manager.HasBehaviourFlags(BehaviourFlag.CONVERSATION_CAT));
    }

    protected override void AnimationComplete()
    {
        // Both branches end on the main animation; the transition flag is just cleared on the way.
        if (_isTransitionAnim)
        {
            _isTransitionAnim = false;
            _animation = GetMainAnimation();
        }
        else
        {
            _animation = GetMainAnimation();
        }
    }
}
