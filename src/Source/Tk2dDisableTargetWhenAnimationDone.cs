/*
 * While enabled, listens for the animator to complete a clip and then deactivates every listed
 * target. The handler is added in OnEnable and removed in OnDisable, so listening stops whenever
 * this object itself is deactivated.
 */
using UnityEngine;

public class Tk2dDisableTargetWhenAnimationDone : MonoBehaviour
{
	public tk2dSpriteAnimator _animator;

	public GameObject[] _targetsToDisable;

	private void Reset()
	{
		_animator = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	private void OnEnable()
	{
		_animator.AnimationCompleted += AnimationCompletedDelegate;
	}

	private void OnDisable()
	{
		_animator.AnimationCompleted -= AnimationCompletedDelegate;
	}

	private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		GameObject[] targetsToDisable = _targetsToDisable;
		foreach (GameObject targetToDisable in targetsToDisable)
		{
			targetToDisable.SetActive(false);
		}
	}
}
