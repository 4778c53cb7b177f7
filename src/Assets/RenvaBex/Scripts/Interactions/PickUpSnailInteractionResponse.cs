/*
 * When an interaction starts, this component subscribes to the interacting character's animator
 * events, stops the snail NPC, hides its active agenda target and plays the pick-up clip. The
 * snail is hidden and the carrying flags are set only when a clip fires its "InputCanCancel"
 * event. Both handlers are unsubscribed when the interaction ends, so each start must be matched
 * by an end.
 */
using UnityEngine;


public class PickUpSnailInteractionResponse : InteractionResponse
{
    public string _pickUpSnailAnimation;
    public string _carrySnailAnimation;
    public string _dropSnailAnimation;

    public GameObject _snail;
    SnailCollectible _snailCollectible;

    void Awake()
    {
        // Cached once. _snail must be assigned and carry a SnailCollectible, because the event
        // callback reads its type.
        _snailCollectible = _snail.GetComponent<SnailCollectible>();
    }

    protected override void OnInteractionEnd()
    {
        interactingCharacter._animator.AnimationCompleted -= AnimationCompletedCallback;
        interactingCharacter._animator.AnimationEventTriggered -= AnimationEventCallback;
    }

    protected override void OnInteractionStart()
    {
        interactingCharacter._animator.AnimationCompleted += AnimationCompletedCallback;
        interactingCharacter._animator.AnimationEventTriggered += AnimationEventCallback;
        // Setting the virtual direction to zero makes the snail stand still before it is picked
        // up.
        _snail.GetComponentInChildren<NPCController>().SetVirtualDirectionImmediate(Vector2.zero);
        if(_snail.GetComponent<Character>()._agenda.activeEntry != null)
        {
            _snail.GetComponent<Character>()._agenda.activeEntry.activeTarget.gameObject.SetActive(false);
        }
        if (!string.IsNullOrEmpty(_pickUpSnailAnimation))
        {
            interactingCharacter._animator.Play(_pickUpSnailAnimation);
        }
    }

    void AnimationEventCallback(tk2dSpriteAnimator tkanimator, tk2dSpriteAnimationClip clip, int frame, string eventName)
    {
        if (eventName == "InputCanCancel")
        {
            _snail.SetActive(false);
            // The generic carrying flag is set for every snail, and the special flag is added on
            // top of it. PutSnailInPotInteractionResponse clears both flags.
            GameUtil.AddTempFlag(GameFlag.TEMP_EVENT_SNAILS_STELLA_CARRYING_SNAIL);
            if (_snailCollectible._snailType == SnailType.SPECIAL)
            {
                GameUtil.AddTempFlag(GameFlag.TEMP_EVENT_SNAILS_STELLA_CARRYING_SPECIAL_SNAIL);
            }
        }
    }

    void AnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        
    }
}
