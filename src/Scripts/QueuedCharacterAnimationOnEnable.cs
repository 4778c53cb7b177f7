/*
 * Plays a list of animation clips on a character one after another. OnEnable resolves the
 * character, through an ObjectTarget if present, subscribes to its animator's completion event and
 * plays the first clip; each completion then plays the next clip until the list runs out.
 */
using UnityEngine;

public class QueuedCharacterAnimationOnEnable : MonoBehaviour
{
    public Transform _targetCharacter;
    public string[] _animQueue;

    tk2dSpriteAnimator _animator;
    int _currentIndex;

    void Reset()
    {
        // Only an editor default; OnEnable replaces it with the character's animator.
        _animator = GetComponentInChildren<tk2dSpriteAnimator>();
    }

    void OnEnable()
    {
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
            Debug.LogError("Could not find Character class on targetCharacter", this);
            return;
        }

        _animator = character._animator;
        // Restarts from the first clip on every enable.
        _currentIndex = 0;
        _animator.AnimationCompleted += AnimationCompletedDelegate;
        StartNewAnim();
    }

    void OnDisable()
    {
        // Unsubscribes so completions after disable no longer advance this queue.
        _animator.AnimationCompleted -= AnimationCompletedDelegate;
    }

    void StartNewAnim()
    {
        if (_currentIndex < _animQueue.Length)
        {
            _animator.PlayFromFrame(_animQueue[_currentIndex], 0);
            _currentIndex++;
        }
    }

    void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        StartNewAnim();
    }
}
