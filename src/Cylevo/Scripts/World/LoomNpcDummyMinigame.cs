/*
 * While a character interacts, listens to its animator's animation events and fires the loom VFX
 * controller's cut event whenever the event text equals the configured name; the handler is
 * removed when the interaction ends.
 */
using UnityEngine;

public class LoomNpcDummyMinigame : NPCDummyMinigame
{
    public FX_LoomVFXController _loomVFXController;
    public string _animationEventVfx;

    protected override void OnInteractionStart()
    {
        interactingCharacter._animator.AnimationEventTriggered += OnAnimationEvent;
        base.OnInteractionStart();
    }

    protected override void OnInteractionEnd()
    {
        interactingCharacter._animator.AnimationEventTriggered -= OnAnimationEvent;
        base.OnInteractionEnd();
    }

    public void OnAnimationEvent(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame, string eventInfo)
    {
        if (eventInfo == _animationEventVfx)
        {
            _loomVFXController._cutNPCEvent.Invoke();
        }
    }
}
