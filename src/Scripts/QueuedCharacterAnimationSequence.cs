/*
 * Sequence step that plays a list of clips in order and ends the sequence once the list is used
 * up. It uses the character's animator, or a tk2dSpriteAnimator on the target itself when no
 * Character is found. The next clip starts either on the completion event or, for looping clips,
 * from Update once the clip loops or reaches its loop section.
 */
using UnityEngine;

public class QueuedCharacterAnimationSequence : SequentiableBehaviour
{
    public Transform _targetCharacter;
    public string[] _animQueue;

    tk2dSpriteAnimator _animator;
    int _currentIndex;

    void Reset()
    {
        _animator = GetComponentInChildren<tk2dSpriteAnimator>();
    }

    private void OnEnable()
    {
        StartSequence();
        Character character = null;
        ObjectTarget objectTarget = _targetCharacter.GetComponent<ObjectTarget>();
        if (objectTarget != null)
        {
            GameObject targetGo = objectTarget.GetTarget();
            if (targetGo != null)
            {
                character = targetGo.GetComponent<Character>();
            }
        }
        else
        {
            character = _targetCharacter.GetComponent<Character>();
        }

        if (character == null)
        {
            _animator = _targetCharacter.GetComponent<tk2dSpriteAnimator>();
        }
        else
        {
            _animator = character._animator;
        }

        if (_animator == null)
        {
            Debug.LogError("Could not find Animator class on Target Character", this);
            // Returns without ending the sequence when no animator is found.
            return;
        }

        _currentIndex = 0;
        _animator.AnimationCompleted += AnimationCompletedDelegate;
        StartNewAnim();
    }

    void Update()
    {
        // Advances past a Loop clip on the first frame it is current, and past a LoopSection clip
        // once its frame reaches loopStart.
        if ((_animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.LoopSection && _animator.CurrentFrame >= _animator.CurrentClip.loopStart) || (_animator.CurrentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop))
        {
            StartNewAnim();
        }
    }

    void OnDisable()
    {
        _animator.AnimationCompleted -= AnimationCompletedDelegate;
    }

    void StartNewAnim()
    {
        if (_currentIndex < _animQueue.Length)
        {
            _animator.PlayFromFrame(_animQueue[_currentIndex], 0);
            _currentIndex++;
        }
        else
        {
            // Reached on any advance after the last clip, so EndSequence can be called again by
            // later completions or Update checks.
            EndSequence();
        }
    }

    void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        StartNewAnim();
    }
}
