/*
 * Plays a tk2d sprite animation from its first frame and ends the sequence at a point set by the
 * clip's wrap mode. Once clips end on completion, Loop clips on the first Update, and LoopSection
 * clips on entering the loop section. _isListening records whether the completion handler is
 * subscribed, so it is added once and removed on disable or end. _hasEnded stops Update's checks
 * after the first end.
 */
using UnityEngine;

public class tk2dAnimationSequence : SequentiableBehaviour
{
    public tk2dSpriteAnimator _animator;
    public string _animationName;
    [Tooltip("**Only change a thing for animation with 'Loop section'.** By default, animation with a 'Loop section' will only 'END' when the loop section part starts. If you check this, the sequence will be considered 'ENDED' as soon as the animation starts.")]
    public bool _endSequenceAtTheStart;
    public bool _endSequenceIfAnimatorDisabled = false;
	
    private bool _isListening;
    private bool _hasEnded;
    private void OnEnable()
    {
        base.StartSequence();
        // Without a name the animator's current clip is restarted, and any completed clip is
        // accepted.
        if (this._animationName != "" && this._animationName != string.Empty)
        {
            this._animator.PlayFromFrame(this._animationName, 0);
        }
        else
        {
            this._animator.PlayFromFrame(0);
        }
        this._hasEnded = false;
        if (this._animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && !this._isListening)
        {
            this._animator.AnimationCompleted += this.AnimationCompletedDelegate;
            this._isListening = true;
        }
    }

    private void OnDisable()
    {
        if (this._isListening)
        {
            this._animator.AnimationCompleted -= this.AnimationCompletedDelegate;
            this._isListening = false;
        }
    }
	
    private void Update()
    {
        if (!this._hasEnded)
        {
            // The first clause is true for a LoopSection clip whose frame has reached loopStart;
            // with loopStart 4 the sequence runs through frames 0 to 3 and ends at frame 4.
            if (!(this._animator.CurrentClip.wrapMode != tk2dSpriteAnimationClip.WrapMode.LoopSection || this._animator.CurrentFrame < this._animator.CurrentClip.loopStart) || this._animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop || this._endSequenceAtTheStart)
            {
                this.EndSequence();
            }
            // Ends the sequence when a Once clip was replaced by a different clip before its
            // completion was reported.
            if (this._isListening && this._animationName != "" && this._animationName != string.Empty && this._animator.CurrentClip.name != this._animationName)
            {
                this.EndSequence();
            }
            if (_endSequenceIfAnimatorDisabled) {
                if (!_animator.gameObject.activeInHierarchy || !_animator.enabled) {
                    this.EndSequence();
                }
            }
        }
    }

    private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        if (this._animationName == "" || this._animationName == string.Empty || clip.name == this._animationName)
        {
            this.EndSequence();
        }
    }

    protected override void EndSequence()
    {
        if (this._isListening)
        {
            this._animator.AnimationCompleted -= this.AnimationCompletedDelegate;
            this._isListening = false;
        }
        this._hasEnded = true;
        base.EndSequence();
    }
}
