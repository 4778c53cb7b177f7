/*
 * A sequence step that plays a clip on a character's animator and ends the sequence once the
 * animation has finished or begun looping. The character is found through an ObjectTarget when one
 * is present, otherwise on _characterTarget itself. Clips with the Once wrap mode end through the
 * AnimationCompleted event, while looping clips end from Update.
 */
using UnityEngine;


public class CharacterAnimationSequence : SequentiableBehaviour {
    public Transform _characterTarget;
    public string _animationName;
    private bool _isListening;
    private bool _hasEnded;
    private tk2dSpriteAnimator _animator;

    private void OnEnable() {
        StartSequence();

        Character c = null;
        ObjectTarget ot = _characterTarget.GetComponent<ObjectTarget>();
        if (ot != null) {
            GameObject to = ot.GetTarget();
            if (to != null) {
                c = to.GetComponent<Character>();
            }
        } else {
            c = _characterTarget.GetComponent<Character>();
        }


        if (c == null) {
            Debug.LogError("Could not find Character class on targetCharacter");
            return;
        }

        _animator = c._animator;

        // An empty name restarts the current clip from frame 0 instead of switching clips.
        if (_animationName != "" && _animationName != string.Empty) {
            _animator.PlayFromFrame(_animationName, 0);
        } else {
            _animator.PlayFromFrame(0);
        }

        _hasEnded = false;
        // Only Once clips subscribe to AnimationCompleted; _isListening records this so OnDisable
        // unsubscribes only when needed.
        if (_animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once) {
            _animator.AnimationCompleted += AnimationCompletedDelegate;
            _isListening = true;
        }
    }

    private void OnDisable() {
        if (_isListening) {
            _animator.AnimationCompleted -= AnimationCompletedDelegate;
            _isListening = false;
        }
    }

    private void Update() {
        if (_hasEnded) {
            return;
        }

        // && binds tighter than ||, so this ends a LoopSection clip once it reaches loopStart, or
        // a Loop clip on the first Update.
        if (_animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.LoopSection &&
            _animator.CurrentFrame >= _animator.CurrentClip.loopStart ||
            _animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) {
            EndSequence();
        }
    }

    private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip) {
        // Unsubscribes before ending so the handler runs at most once per enable.
        _animator.AnimationCompleted -= AnimationCompletedDelegate;
        _isListening = false;
        EndSequence();
    }

    protected override void EndSequence() {
        _hasEnded = true;
        base.EndSequence();
    }
}
