/*
 * Coroutine yield that optionally starts the clip and then waits while the given sprite animator
 * is playing that clip; a null animator or clip ends the wait at once.
 */
using UnityEngine;

public class WaitForAnimation : CustomYieldInstruction
{
    private readonly tk2dSpriteAnimator _animator;
    private readonly tk2dSpriteAnimationClip _clip;

    public WaitForAnimation(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, bool playClip)
    {
        _animator = animator;
        _clip = clip;
        if (playClip && animator != null && clip != null)
        {
            animator.Play(clip);
        }
    }

    public override bool keepWaiting
    {
        get { return _animator != null && _clip != null && _animator.IsPlaying(_clip); }
    }
}
