/*
 * On entry, plays the named clip from _fromFrame with its fps set so the whole clip lasts
 * _swingTime. The earlier fps is restored on exit.
 */
using UnityEngine;

public class PlayScaledPickaxeAnimationOnEnter : BaseMiningState
{
    [Header("Required Parameters")]
    public string _clipName;
    public int _fromFrame;

    private tk2dSpriteAnimationClip _clip;
    private float _initialFps;
    
    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        _clip = interactionResponse.interactingCharacter._animator.GetClipByName(_clipName);
        _initialFps = interactionResponse.interactingCharacter._animator.ClipFps;
        interactionResponse.interactingCharacter._animator.Stop();
        interactionResponse.interactingCharacter._animator.PlayFromFrame(_clip, _fromFrame);
        // For example, 12 frames and a 0.6 second swing time give 20 fps.
        interactionResponse.interactingCharacter._animator.ClipFps = _clip.frames.Length / miningMinigame._swingTime;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        interactionResponse.interactingCharacter._animator.ClipFps = _initialFps;
    }
}
