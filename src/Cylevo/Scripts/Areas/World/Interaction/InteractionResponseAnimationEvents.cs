/*
 * Routes tk2d animation events from the character using an InteractionResponse to UnityEvents set
 * in the inspector. Through the response's start and end events, it subscribes to the interacting
 * character's animator only while an interaction runs. Named animation events and completed clips
 * then fire their matching listeners. OnDisable drops both the response and the animator
 * subscriptions, so disabling mid-interaction leaves no handler attached.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

/// <summary>
/// Used to listen for animation events on the animator controlling the attached InteractionResponse.
/// </summary>
public class InteractionResponseAnimationEvents : MonoBehaviour 
{
	public InteractionResponse _interactionResponse;

	// Important members for storing info on a single animation event.
	[Serializable]
	struct AnimationEventListener
	{
		public string _tk2dEventName;
		public UnityEvent OnEventFired;
	}

	[Serializable]
	struct AnimationCompletedListener
	{
		public string _clipName;
		public UnityEvent OnEventFired;
	}
	[SerializeField]
	AnimationEventListener[] _animationEvents;
	[SerializeField]
	AnimationCompletedListener[] _animationCompleted;

	// Listen for the attached InteractionResponse to start and end to bind/unbind.
	void OnEnable()
	{
		_interactionResponse.InteractionStarted += InteractionStartedCallback;
		_interactionResponse.InteractionEnded += InteractionEndedCallback;
	}

	void OnDisable()
	{
		_interactionResponse.InteractionStarted -= InteractionStartedCallback;
		_interactionResponse.InteractionEnded -= InteractionEndedCallback;

		// The animator is only reached when a character is still set; removing a handler that
		// isn't attached does nothing.
		if(_interactionResponse.interactingCharacter != null)
		{

			_interactionResponse.interactingCharacter._animator.AnimationEventTriggered -= tk2dAnimationEventCallback;
			_interactionResponse.interactingCharacter._animator.AnimationCompleted -= tk2dAnimationCompletedCallback;
		}
	}

	void InteractionStartedCallback()
	{
		// The end callback unsubscribes through interactingCharacter again, so removal relies on
		// it naming the same character when the interaction ends.
		_interactionResponse.interactingCharacter._animator.AnimationEventTriggered += tk2dAnimationEventCallback;
		_interactionResponse.interactingCharacter._animator.AnimationCompleted += tk2dAnimationCompletedCallback;
	}

	void tk2dAnimationCompletedCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		foreach (AnimationCompletedListener l in _animationCompleted)
		{
			// An empty or null _clipName matches every completed clip.
			if (string.IsNullOrEmpty(l._clipName) || clip.name == l._clipName)
			{
				l.OnEventFired.Invoke();
			}
		}
	}

	void InteractionEndedCallback()
	{
		_interactionResponse.interactingCharacter._animator.AnimationEventTriggered -= tk2dAnimationEventCallback;
		_interactionResponse.interactingCharacter._animator.AnimationCompleted -= tk2dAnimationCompletedCallback;
	}

	void tk2dAnimationEventCallback(tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip, int frame, string eventName)
	{
		foreach(AnimationEventListener l in _animationEvents)
		{
			// Every entry with a matching name fires, so duplicate entries each invoke.
			if(l._tk2dEventName == eventName)
			{
				l.OnEventFired.Invoke();
			}
		}
	}
}
