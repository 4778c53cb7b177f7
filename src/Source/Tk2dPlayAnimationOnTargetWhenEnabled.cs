/*
 * On enable, finds every animator on the target and its children and switches each one to a clip
 * named after its current clip plus the suffix. When _destroyAnimatorOnEnd is set, each animator's
 * object is destroyed once that clip completes.
 */
using System;
using UnityEngine;

public class Tk2dPlayAnimationOnTargetWhenEnabled : MonoBehaviour
{
	[Tooltip("Iterates through all the children object and to also play the anim.")]
	public GameObject _animationTarget;

	[Tooltip("Add the anim name as a suffix to the currently playing anim")]
	public string _animNameSuffix;

	public bool _destroyAnimatorOnEnd;

	private tk2dSpriteAnimator[] _animatedObjects;

	private void OnEnable()
	{
		_animatedObjects = _animationTarget.GetComponentsInChildren<tk2dSpriteAnimator>();
		tk2dSpriteAnimator[] animatedObjects = _animatedObjects;
		foreach (tk2dSpriteAnimator animatedObject in animatedObjects)
		{
			// Example: a current clip named Idle with the suffix _Out plays Idle_Out. This needs
			// each animator to have a current clip.
			string animName = animatedObject.CurrentClip.name + _animNameSuffix;
			animatedObject.Play(animName);
			if (_destroyAnimatorOnEnd)
			{
				animatedObject.AnimationCompleted += AnimationCompletedDelegate;
			}
		}
	}

	private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		// The handler is removed before destroying, so each animator fires it at most once.
		sprite.AnimationCompleted -= AnimationCompletedDelegate;
		if (_destroyAnimatorOnEnd)
		{
			UnityEngine.Object.Destroy(sprite.gameObject);
		}
	}
}
