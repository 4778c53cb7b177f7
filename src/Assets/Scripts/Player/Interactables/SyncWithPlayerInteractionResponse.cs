/*
 * Base for interactions that move the interacting character to a spot and then play paired
 * animations. At start it caches the owner's NPC controller, and it either lerps the interacting
 * character to LerpTarget, optionally with a lerp-in animation, or runs FallbackAction when
 * IsActionValid fails. After the lerp, the callback adds a behaviour flag to the owner by
 * interacting character type, plays that type's animation, disables the NPC controller and sets
 * the sprite flip. At end it stops lerps, re-enables or restores the controller, removes flags,
 * resets animation, unsubscribes from conversation end and ends any active conversation.
 */
using System;
using UnityEngine;

/// <summary>
/// A version of popup interaction response that lerps the player to a specific 2d spot and plays the specified animation.
/// </summary>
public abstract class SyncWithPlayerInteractionResponse : InteractionResponse
{
    public string _playerAnimation = "Empty_Animation";
    public string _interactingCharacterAnimation = "";
    public string _lerpInAnimation="";
    [Tooltip("Set to -1 to not override the speed")]
    public float _lerpSpeed = -1;
    public bool _canTeleportDuringLerp = true;
    public bool _endWithIdleAnimation = true;

    /// <summary>
    /// Enabled state of the NPC controller at interaction start; read back only when
    /// ShouldRestorePreviousControllerState returns true.
    /// </summary>
    bool _previousNPCControllerState;

    protected Character _character;
    protected BaseController _controller;

    protected NPCController _cylevoController;

    /// <summary>
    /// When true at interaction end, InteractEnd is unsubscribed from the owner's
    /// ConversationEnded; OnInteractionStart resets it to false once the lerp is started.
    /// </summary>
    protected bool _waitingForConversationEnd;

    /// <summary>
    /// Where the interacting character stood before the lerp moved it.
    /// </summary>
    protected Vector2 _initialPosition;

    /// <summary>
    /// Added to the owning character while a Player or an AdditionalPlayer is animated; CleanSetup
    /// removes the matching flag.
    /// </summary>
    public BehaviourFlag _playerBehaviourFlag;
    public BehaviourFlag _catBehaviourFlag;

    protected abstract bool IsActionValid();
    protected abstract Vector3 LerpTarget();
    protected abstract void FallbackAction();
    protected abstract void AnimationEndAction();
    protected abstract void CatAnimationEndAction();

    protected virtual void Awake()
    {
        if (_character == null)
        {
            // A Character already assigned is kept; otherwise it is looked up on this object or
            // its parents.
            _character = GetComponentInParent<Character>();
        }
    }


    protected override void OnInteractionStart()
    {
        // Temporarily turn off Cylevo's controller
        if (!_cylevoController)
        {
            // Looked up once and cached; the as-cast leaves it null when the owner's controller is
            // not an NPCController.
            _cylevoController = _character._behaviourManager._controller as NPCController;
        }

        if (_cylevoController != null && ShouldRestorePreviousControllerState())
        {
            // Recorded before anything changes it, so OnInteractionEnd can put the same state
            // back.
            _previousNPCControllerState = _cylevoController.enabled;
        }

        _controller = interactingCharacter._controller;

        if (IsActionValid())
        {
            _initialPosition = interactingCharacter.transform.position;

            // Lerp the calling character first and then execute the code
            if (string.IsNullOrEmpty(_lerpInAnimation))
            {
                // The two calls differ only in passing no lerp-in animation (null) or the named
                // one; lerpInCompletedCallback runs when the move finishes.
                interactingCharacter._lerp.LERPToLocation(LerpTarget(), 0.5f, 0, null, lerpInCompletedCallback, false, _lerpSpeed, false, _canTeleportDuringLerp);
            }
            else
            {
                interactingCharacter._lerp.LERPToLocation(LerpTarget(), 0.5f, 0, _lerpInAnimation, lerpInCompletedCallback, false, _lerpSpeed, false, _canTeleportDuringLerp);
            }

            _waitingForConversationEnd = false;
        }
        else
        {
            FallbackAction();
        }
    }

    protected virtual void lerpInCompletedCallback(bool obj)
    {
        // Animations
        if (interactingCharacter._characterType == CharacterType.Player)
        {
            _character._behaviourManager.AddBehaviourFlag(_playerBehaviourFlag);
            interactingCharacter._animator.Play(_playerAnimation);
        }
        else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
        {
            _character._behaviourManager.AddBehaviourFlag(_catBehaviourFlag);
            interactingCharacter._animator.Play(_interactingCharacterAnimation);
        }

        if (_cylevoController)
        {
            _cylevoController.enabled = false;
        }

        // Example: the owner last moved with x = -1, so isRight is false and FlipX is cleared.
        bool isRight = _character._behaviourManager.lastActiveDirection.x > 0;
        interactingCharacter._animator.Sprite.FlipX = isRight;
    }

    protected virtual void lerpOutCompletedCallback(bool obj)
    {
        interactingCharacter._animator.Play("Idle");
    }

    /// <summary>
    /// Returning false means the NPC controller is re-enabled at the end instead of being restored
    /// to its earlier state.
    /// </summary>
    protected virtual bool ShouldRestorePreviousControllerState()
    {
        return false;
    }

    protected override void OnInteractionEnd()
    {
        _controller = null;

        // stop possible lerps
        interactingCharacter._lerp.StopLerpCoroutine();

        // Restore cylevo's controller
        if (_cylevoController)
        {
            if (ShouldRestorePreviousControllerState())
            {
                _cylevoController.enabled = _previousNPCControllerState;
            }
            else
            {
                _cylevoController.enabled = true;
            }
        }

        // Remove any custom setup
        CleanSetup();

        if (_waitingForConversationEnd)
        {
            _character._conversationManager.ConversationEnded -= InteractEnd;
        }

        // If the character is in conversation, end it
        if (_character._conversationManager.activeConversation != null)
        {
            _character._conversationManager.EndConversation(true);
        }
    }

    /// <summary>
    /// Cleans the setup from all lerps and animations
    /// </summary>
    protected virtual void CleanSetup()
    {
        // Restore idle animation
        if (_endWithIdleAnimation)
        {
            // The player goes to Idle_Passive only when its current clip already starts with Idle;
            // any other clip, or any other character, goes to Idle.
            if (interactingCharacter == GameUtil.PlayerCharacter && interactingCharacter._animator.CurrentClip.name.StartsWith("Idle"))
            {
                interactingCharacter._animator.Play("Idle_Passive");
            }
            else
            {
                interactingCharacter._animator.Play("Idle");
            }
        }

        if (interactingCharacter._characterType == CharacterType.Player)
        {
            _character._behaviourManager.RemoveBehaviourFlag(_playerBehaviourFlag);
        }
        else if (interactingCharacter._characterType == CharacterType.AdditionalPlayer)
        {
            _character._behaviourManager.RemoveBehaviourFlag(_catBehaviourFlag);
        }
    }
}
