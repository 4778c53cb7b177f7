/*
 * Deactivates this object when the animator completes a clip. The handler is added once in Start
 * and is never removed.
 */
using UnityEngine;

public class Tk2dDisableWhenAnimationDone : MonoBehaviour
{
	public tk2dSpriteAnimator _animator;

	private void Reset()
	{
		_animator = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	private void Start()
	{
		_animator.AnimationCompleted += AnimationCompletedDelegate;
	}

	private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		base.gameObject.SetActive(false);
	}
}
