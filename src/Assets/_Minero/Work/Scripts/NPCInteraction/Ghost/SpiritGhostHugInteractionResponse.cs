/*
 * A hug response for ghost spirits that can make the ghost play a turn clip before the hug. The
 * interacting character faces the ghost first. If the ghost's flip then matches the character's,
 * or the turn clip is already playing, the interaction is locked and the base start runs only when
 * the clip completes.
 */
using UnityEngine;
using System;

public class SpiritGhostHugInteractionResponse : HugInteractionResponse
{
    public string _turnAnimationName = "Idle_Turn";

    protected override void OnInteractionStart()
    {
        interactingCharacter.FaceTowardsPosition(_character.transform.position);
        // Both checks are taken before the ghost turns, so they reflect its facing before
        // FaceTowardsPosition.
        bool isClipAlreadyPlaying = _character._animator.CurrentClip.name.Equals(_turnAnimationName);
        bool isFlipMatching = _character._animator.Sprite.FlipX == interactingCharacter._animator.Sprite.FlipX;

        _character.FaceTowardsPosition(interactingCharacter.transform.position);

        if (isFlipMatching || isClipAlreadyPlaying)
        {
            _character._animator.AnimationCompleted += OnAnimationComplete;
            _character._behaviourManager.TakeControlOfAnimation();
            // An already playing turn clip is not restarted; the handler waits for it to complete.
            if (!isClipAlreadyPlaying)
            {
                _character._animator.Play(_turnAnimationName);
            }
            Lock();
        }
        else
        {
            base.OnInteractionStart();
        }
    }

    /// <summary>
    /// Unsubscribing here covers interactions that end before the turn clip completes.
    /// </summary>
    protected override void CleanSetup()
    {
        interactingCharacter._animator.Play("Idle");
        _character._animator.AnimationCompleted -= OnAnimationComplete;
        base.CleanSetup();
    }

    /// <summary>
    /// Ignores other clips, so only the turn clip's completion starts the hug.
    /// </summary>
    private void OnAnimationComplete(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name.Equals(_turnAnimationName))
        {
            _character._behaviourManager.ReturnControlOfAnimation();
            base.OnInteractionStart();
            _character._animator.AnimationCompleted -= OnAnimationComplete;
        }
    }
}
