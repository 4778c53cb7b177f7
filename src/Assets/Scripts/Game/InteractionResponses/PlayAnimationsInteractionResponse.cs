/*
 * Plays the _animations list in order on the character, and optionally _additionalAnimations on a
 * second animator. Each list advances from its own AnimationCompleted callback. Without
 * _manualTimeOut, whichever list finishes first cancels the interaction. With it, a delayed
 * InteractCancel after _time seconds ends it, and the last clips keep playing until then.
 * OnInteractionEnd cancels the pending invoke, removes the callbacks and returns animation
 * control.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayAnimationsInteractionResponse : InteractionResponse
{
	public List<string> _animations;
	public tk2dSpriteAnimator _additionalAnimator;
	public List<string> _additionalAnimations;

	public bool _manualTimeOut;
	public float _time;
	int curIndex;
	int additionalCurIndex;

	protected override void OnInteractionStart()
	{
		if (_manualTimeOut)
		{
			// Invoked by method name; the CancelInvoke in OnInteractionEnd stops it if the
			// interaction ends earlier.
			Invoke("InteractCancel", _time);
		}

		curIndex = 0;
		interactingCharacter._behaviourManager.TakeControlOfAnimation();
		interactingCharacter._animator.AnimationCompleted += OnAnimationCompletedCallback;
		// Index 0 is read directly, so _animations needs at least one entry, and so does
		// _additionalAnimations when _additionalAnimator is set.
		interactingCharacter._animator.Play(_animations[curIndex]);
		if (_additionalAnimator)
		{
			additionalCurIndex = 0;
			_additionalAnimator.AnimationCompleted += OnAdditionalAnimationCompletedCallback;
			_additionalAnimator.Play(_additionalAnimations[additionalCurIndex]);
		}
	}

	/// <summary>
	/// Example with three names: the first two completions play indices 1 and 2, and the third
	/// makes curIndex 3, equal to Count, so the interaction is cancelled.
	/// </summary>
	private void OnAnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		curIndex++;
		if(curIndex < _animations.Count)
		{
			interactingCharacter._animator.Play(_animations[curIndex]);
		}
		else if(!_manualTimeOut)
		{
			InteractCancel();
		}
	}

	private void OnAdditionalAnimationCompletedCallback(tk2dSpriteAnimator arg1, tk2dSpriteAnimationClip arg2)
	{
		additionalCurIndex++;
		if (additionalCurIndex < _additionalAnimations.Count)
		{
			_additionalAnimator.Play(_additionalAnimations[additionalCurIndex]);
		}
		else if (!_manualTimeOut)
		{
			InteractCancel();
		}
	}

	protected override void OnInteractionEnd()
	{
        CancelInvoke();
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompletedCallback;
		interactingCharacter._behaviourManager.ReturnControlOfAnimation();
		if (_additionalAnimator)
		{
			_additionalAnimator.AnimationCompleted -= OnAdditionalAnimationCompletedCallback;
		}
	}
}
