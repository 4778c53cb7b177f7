/*
 * Plays the named clips in _animQueue one after another each time the object is enabled. OnEnable
 * resets the index and starts the first clip, and each completion starts the next. Once the queue
 * runs out, completions do nothing.
 */
using UnityEngine;

public class Tk2dPlayQueuedAnimationWhenEnabled : MonoBehaviour
{
	public tk2dSpriteAnimator _animator;

	public string[] _animQueue;

	private int _currentIndex;

	private void Reset()
	{
		_animator = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	private void OnEnable()
	{
		_currentIndex = 0;
		_animator.AnimationCompleted += AnimationCompletedDelegate;
		StartNewAnim();
	}

	private void OnDisable()
	{
		_animator.AnimationCompleted -= AnimationCompletedDelegate;
	}

	private void StartNewAnim()
	{
		if (_currentIndex < _animQueue.Length)
		{
			_animator.PlayFromFrame(_animQueue[_currentIndex], 0);
			_currentIndex++;
		}
	}

	private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		StartNewAnim();
	}
}
