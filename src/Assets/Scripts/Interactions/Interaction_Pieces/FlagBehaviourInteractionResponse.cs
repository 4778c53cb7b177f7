/*
 * For the length of the interaction, gives another character a behaviour flag aimed at the
 * interacting character's position. It can also play an animation on the interacting character,
 * and the interaction ends when a clip with that name completes. End removes the flag and the
 * handler.
 */
using UnityEngine;

public class FlagBehaviourInteractionResponse : InteractionResponse
{
    public Character _characterToGiveBehaviourTo;
    public BehaviourFlag _behaviourFlag = BehaviourFlag.TRADE;
    public string _interactingCharacterAnimation;

    protected override void OnInteractionStart()
    {
        if (!string.IsNullOrEmpty(_interactingCharacterAnimation))
        {
            interactingCharacter._animator.Play(_interactingCharacterAnimation);    
        }
        // The handler is attached even with no animation set; the interaction then ends only
        // through a clip whose name matches the field, or through another end path.
        interactingCharacter._animator.AnimationCompleted += OnAnimationCompletedCallback;
        _characterToGiveBehaviourTo._behaviourManager.behaviourTarget = interactingCharacter.transform.position;
        _characterToGiveBehaviourTo._behaviourManager.AddBehaviourFlag(_behaviourFlag);
    }

    private void OnAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == _interactingCharacterAnimation)
        {
            InteractEnd();    
        }
    }

    protected override void OnInteractionEnd()
    {
        _characterToGiveBehaviourTo._behaviourManager.RemoveBehaviourFlag(_behaviourFlag);
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompletedCallback;
    }
}
