/*
 * Shows a 0-to-1 progress value by jumping to a matching frame of the first clip in the animator's
 * library, and tints through the animator's sprite color. Awake caches that clip, so SetProgress
 * needs Awake to have run first; OnEnable resets the display to frame 0.
 */
using UnityEngine;

public class AnimatedProgressIndicator : BaseProgressIndicator
{
    public tk2dSpriteAnimator _animator;

    private float _currentProgress = 0f;
    private tk2dSpriteAnimationClip _animClip;

    private void Awake()
    {
        this._animClip = this._animator.Library.clips[0];
    }

    private void OnValidate()
    {
        // Editor-only convenience that fills the animator from the same GameObject when none is
        // assigned.
        if (this._animator == null && this.GetComponent<tk2dSpriteAnimator>() != this._animator)
        {
            this._animator = this.GetComponent<tk2dSpriteAnimator>();
        }
    }

    private void OnEnable()
    {
        this.SetProgress(0f);
    }

    public override Color GetColor()
    {
        return this._animator.Sprite.color;
    }

    public override float GetProgress()
    {
        return this._currentProgress;
    }

    public override void SetColor(Color col)
    {
        this._animator.Sprite.color = col;
    }

    public override void SetProgress(float progress)
    {
        this._currentProgress = progress;
        // Maps progress onto frames 0 to Length-1. For a 9-frame clip, 0.5 gives RoundToInt(4) =
        // frame 4. Values outside 0..1 are not clamped here.
        int frame = Mathf.RoundToInt(progress * (this._animClip.frames.Length - 1));
        this._animator.SetFrame(frame);
    }
}
