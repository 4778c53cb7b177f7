/*
 * Plays a hug between the interacting character and a cat. Hug_Cat plays on the character while
 * _behaviourManager holds the HUG flag aimed at the character. The CatEndOfHug animation event
 * makes the cat take over its animation and play the hug transition. When any cat clip completes,
 * the interaction ends. OnInteractionEnd hands animation control back to the cat, clears the flag,
 * raises InteractionEnd and detaches both handlers.
 */
using UnityEngine;
using UnityEngine.Events;

public class CatHugInteractionResponse : InteractionResponse
{
    public BehaviourManager _behaviourManager;
    public Character _cat;
    public UnityEvent InteractionEnd;

    protected override void OnInteractionStart()
    {
        // Both handlers are attached even when the clip is missing and the interaction ends at
        // once.
        _cat._animator.AnimationCompleted += CatAnimationCompleteCallback;
        interactingCharacter._animator.AnimationEventTriggered += AnimationEventCallback;

        var clip = interactingCharacter._animator.GetClipByName("Hug_Cat");
        if (clip != null)
        {
            interactingCharacter._animator.Play(clip);
            _behaviourManager.AddBehaviourFlag(BehaviourFlag.HUG);
            _behaviourManager.behaviourTarget = interactingCharacter.transform.position;
        }
        else
        {
            InteractEnd();
        }
    }

    protected void CatAnimationCompleteCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Any finished cat clip ends the interaction; only the transition clip also clears the
        // flag early and turns the cat.
        if (clip.name == "Transition_Stella_and_Cat_Hug")
        {
            _behaviourManager.RemoveBehaviourFlag(BehaviourFlag.HUG);
            _cat.FaceTowardsPosition(interactingCharacter.transform.position);
        }
        InteractEnd();
    }

    private void AnimationEventCallback(tk2dSpriteAnimator tkanimator, tk2dSpriteAnimationClip clip, int frame, string eventName)
    {
        if (eventName == "CatEndOfHug")
        {
            CatEndOfHug();
        }
    }

    public void CatEndOfHug()
    {
        _cat._behaviourManager.TakeControlOfAnimation();
        _cat.FaceTowardsPosition(interactingCharacter.transform.position);
        _cat._animator.Play("Transition_Stella_and_Cat_Hug");
    }

    protected override void OnInteractionEnd()
    {
        _cat._behaviourManager.ReturnControlOfAnimation();
        _behaviourManager.RemoveBehaviourFlag(BehaviourFlag.HUG);
        InteractionEnd.Invoke();
        _cat._animator.AnimationCompleted -= CatAnimationCompleteCallback;
        interactingCharacter._animator.AnimationEventTriggered -= AnimationEventCallback;
    }
}
