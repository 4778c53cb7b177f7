/*
 * Runs a hug between a spirit and the interacting character on top of the base class's move-in,
 * animate and step-back sequence. Unless mood effects are ignored or the hug is always available,
 * a mood-driven hug attempt can refuse the action. Once the character has moved in, the code waits
 * for the spirit's hug behaviour before playing the matching animation. When the animation
 * completes, it removes its subscriptions and flags, finalizes the attempt, optionally starts a
 * conversation and steps back; the interaction stays locked until the step-back finishes.
 */
using UnityEngine;

public class HugInteractionResponse : SyncWithPlayerInteractionResponse
{
    [Tooltip("Used to find the hug position, will use this object transform if null")]
    public HugBehaviour _hugBehaviour;
    public bool _skipEndConversation;
    public bool _ignoreMoodEffect;    
    public bool _alwaysAvailable;

    MoodActionResult _hugAttemptResult;

    protected override bool ShouldRestorePreviousControllerState()
    {
        return true;
    }

    protected override bool IsActionValid()
    {
        if (!_ignoreMoodEffect && !_alwaysAvailable)
        {
            // The attempt result is kept because StartConversation passes its conversation
            // properties and CleanSetup finalizes it.
            _hugAttemptResult = _character._conversationManager._spiritManager.Hug();
            return _hugAttemptResult.isSuccess;
        }
        // When no attempt is made, _hugAttemptResult keeps whatever value it held before.
        return true;
    }

    protected override Vector3 LerpTarget() {
        return _hugBehaviour == false ? transform.position : _hugBehaviour.GetHugPosition(interactingCharacter);
    }

    protected override void FallbackAction() {
        StartConversation();
    }


    protected override void AnimationEndAction()
    {
        if (!_skipEndConversation)
        {
            // start conversation if requested
            StartConversation();
        }
    }

    protected override void CatAnimationEndAction()
    {
        if (!_skipEndConversation)
        {
            StartConversation();
        }
    }

    protected override void OnInteractionStart()
    {
        base.OnInteractionStart();

        Lock();
    }

    protected override void Awake()
    {
        base.Awake();

        if (_character._behaviourManager &&
            _hugBehaviour == null)
        {
            _hugBehaviour = _character._behaviourManager.GetComponentInChildren<HugBehaviour>();
        }
    }

    void StartConversation()
    {
        _waitingForConversationEnd = true;
        _character._conversationManager.ConversationEnded += InteractEnd;
        _character._conversationManager.TalkTo(interactingCharacter, _hugAttemptResult.conversationProperties);
    }

    protected override void lerpInCompletedCallback (bool obj)
    {
        // The interacting character's animation is started from HugBehaviourStarted, once the
        // spirit has actually switched to its hug behaviour.
        _character._behaviourManager.BehaviourChanged += HugBehaviourStarted;
        // Player and additional player use different completion sources: the spirit's animator for
        // the player and the character's own animator for the additional player, each with its own
        // behaviour flag.
        if (interactingCharacter._characterType == CharacterType.Player)
        {
            _character._behaviourManager._animator.AnimationCompleted += AnimationCompleteCallback;
            _character._behaviourManager.AddBehaviourFlag(_playerBehaviourFlag);
        }
        else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
        {
            interactingCharacter._animator.AnimationCompleted += CatAnimationCompleteCallback;
            _character._behaviourManager.AddBehaviourFlag(_catBehaviourFlag);
        }
        if (_cylevoController)
        {
            _cylevoController.enabled = false;
        }

        Vector2 direction = _character._behaviourManager._character.transform.position - interactingCharacter.transform.position;
        // The interacting character's sprite is flipped when the spirit's last movement direction
        // had positive x.
        bool shouldFlip = _character._behaviourManager.lastActiveDirection.x > 0;
        interactingCharacter._animator.Sprite.FlipX = shouldFlip;
    }


    void HugBehaviourStarted(BaseBehaviour behaviour)
    {
        if (behaviour != null && behaviour is HugBehaviour)
        {
            if (interactingCharacter._characterType == CharacterType.Player)
            {
                interactingCharacter._animator.Play(_playerAnimation);
            }
            else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
            {
                interactingCharacter._animator.Play(_interactingCharacterAnimation);
            }
        }
    }


    protected override void CleanSetup()
    {
        if (!_ignoreMoodEffect)
        {
            _character._conversationManager._spiritManager.FinalizeHug(_hugAttemptResult);
        }
        // Every handler is removed whichever path added it; removing a handler that was never
        // added does nothing, so this can run from either completion path.
        _character._behaviourManager._animator.AnimationCompleted -= AnimationCompleteCallback;
        interactingCharacter._animator.AnimationCompleted -= CatAnimationCompleteCallback;
        _character._behaviourManager.BehaviourChanged -= HugBehaviourStarted;
        
        if (interactingCharacter._characterType == CharacterType.Player)
        {
            _character._behaviourManager.RemoveBehaviourFlag(_playerBehaviourFlag);
        }
        else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
        {
            _character._behaviourManager.RemoveBehaviourFlag(_catBehaviourFlag);
        }
    }

    void CatAnimationCompleteCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // For the additional player, only completion of the hug clip ends the hug; other clips on
        // that animator are ignored.
        if (clip.name == _interactingCharacterAnimation)
        {
            CleanSetup();
            CatAnimationEndAction();
            interactingCharacter._animator.Play("Idle");
        }
    }

    void AnimationCompleteCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // For the player, any completed clip on the spirit's animator ends the hug, and the
        // step-back then waits for the spirit's next animation to start.
        _character._animator.NewAnimationStarted += NewAnimationStarted;
        CleanSetup();
        AnimationEndAction();
    }

    void NewAnimationStarted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // The step-back starts only on a clip other than the hug animation, and this handler then
        // unsubscribes itself so it runs once.
        if (clip.name != _interactingCharacterAnimation)
        {
            if (_endWithIdleAnimation)
            {
                // end up with Idle_passive if the player is doing it here
                if (interactingCharacter == GameUtil.PlayerCharacter && interactingCharacter._animator.CurrentClip.name.StartsWith("Idle"))
                {
                    interactingCharacter._animator.Play("Idle_Passive");
                }
                else
                {
                    interactingCharacter._animator.Play("Idle");
                }
            }
            // The character steps back to its starting position at half its correction speed, and
            // lerpOutCompletedCallback runs when it arrives.
            interactingCharacter._lerp.LERPToLocation(_initialPosition, 0.5f, 0, "Stepback", lerpOutCompletedCallback,
                true, interactingCharacter._locationCorrectionSpeed.GetValue() * 0.5f, true, _canTeleportDuringLerp);
            _character._animator.NewAnimationStarted -= NewAnimationStarted;
        }
    }

    protected override void lerpOutCompletedCallback(bool obj)
    {
        // When the end conversation is skipped, no conversation end will call InteractEnd, so the
        // interaction is ended here before unlocking.
        if (_skipEndConversation)
        {
            InteractEnd();
        }
        Unlock();
    }
}
