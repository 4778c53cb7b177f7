/*
 * The first time any listed animator completes a clip, destroys _objectToDestroy, or this object
 * when that field is unset. All handlers are removed at that moment, so later completions do
 * nothing.
 */
using UnityEngine;

public class Tk2dDestroyWhenAnimationDone : MonoBehaviour
{
	public tk2dSpriteAnimator[] _animators;
	public GameObject _objectToDestroy;

	private void Start()
	{
		tk2dSpriteAnimator[] animators = _animators;
		foreach (tk2dSpriteAnimator anim in animators)
		{
			if (anim != null)
			{
				anim.AnimationCompleted += AnimationCompletedDelegate;
			}
		}
	}

	private void AnimationCompletedDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		tk2dSpriteAnimator[] animators = _animators;
		foreach (tk2dSpriteAnimator anim in animators)
		{
			if (anim != null)
			{
				anim.AnimationCompleted -= AnimationCompletedDelegate;
			}
		}
		if (_objectToDestroy == null)
		{
			Object.Destroy(base.gameObject);
		}
		else
		{
			Object.Destroy(_objectToDestroy);
		}
	}
}
