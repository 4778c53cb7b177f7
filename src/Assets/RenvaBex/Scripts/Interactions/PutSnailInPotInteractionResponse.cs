/*
 * Plays an optional clip on the interacting character. When a clip completes, it fires
 * OnInteractSuccess and clears both snail-carrying temp flags. The completion handler is
 * subscribed when the interaction starts and removed when it ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class PutSnailInPotInteractionResponse : InteractionResponse
{
    public string _animation;
    public UnityEvent OnInteractSuccess;

    protected override void OnInteractionEnd()
    {
        interactingCharacter._animator.AnimationCompleted -= AnimationCompletedCallback;
    }

    protected override void OnInteractionStart()
    {
        interactingCharacter._animator.AnimationCompleted += AnimationCompletedCallback;
        if (!string.IsNullOrEmpty(_animation))
        {
            interactingCharacter._animator.Play(_animation);
        }
    }

    void AnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
    {
        // Runs on any clip completing while subscribed, not only _animation. When _animation is
        // empty, nothing is played here.
        OnInteractSuccess.Invoke();
        GameUtil.RemoveTempFlag(GameFlag.TEMP_EVENT_SNAILS_STELLA_CARRYING_SNAIL);
        GameUtil.RemoveTempFlag(GameFlag.TEMP_EVENT_SNAILS_STELLA_CARRYING_SPECIAL_SNAIL);
    }
}
