/*
 * On entry, rewards the current item and cycles the workstation to the next recipe. If a recipe
 * remains, nextItemTrigger fires at once. Otherwise the state waits for a named animation event on
 * the character's sprite animator and fires noItemTrigger when it arrives. The subscription is
 * recorded together with the character it was made on, so exit, disable and destroy can remove it
 * from that same animator.
 */
using System;
using UnityEngine;
using Rewired;

public class SpawnResultWorkstationState : BaseWorkstationState
{
	public String animationEvent;
	public String noItemTrigger;
	public String nextItemTrigger;

	tk2dSpriteAnimationClip _clip;

	/// <summary>
	/// Stops a second subscription when the state is re-entered before exit has removed the first.
	/// </summary>
	bool _hasRegisteredCallback;

	/// <summary>
	/// Unsubscribing uses this stored character instead of reading interactionResponse again.
	/// </summary>
	Character _callbackCharacter;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		workstation.RewardItemAndCycleNext(); // Spawns an item, etc

		if(workstation.currentMinigameRecipe == null) { // Rewards won't find any more recipes
			// Listen for the probably-related-to-item-spawn frame to then play "noItemTrigger"
			if(!_hasRegisteredCallback) {
				// Be careful, this assumes the interaction response belongs to correct character
				interactionResponse.interactingCharacter._animator.AnimationEventTriggered += AnimationEventCallback;
				_hasRegisteredCallback = true;
				_callbackCharacter = interactionResponse.interactingCharacter;
			}
		}else   {
			animator.SetTrigger(nextItemTrigger);
		}
	}

	void AnimationEventCallback(tk2dSpriteAnimator tkanimator, tk2dSpriteAnimationClip clip, int frame, String eventName)
	{
		// Events with other names, and other frames, are ignored.
		if(eventName == animationEvent) {
			// Uses Unity's null check, so a destroyed animator takes the error branch.
			if(animator) {
				animator.SetTrigger(noItemTrigger);
			}else {
				Debug.LogError("Callback on null animator, please make sure it is correct");
			}
		}
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
	{
		if(_hasRegisteredCallback) {
			_callbackCharacter._animator.AnimationEventTriggered -= AnimationEventCallback;
			_hasRegisteredCallback = false;
			_callbackCharacter = null;
		}

		// Clears a noItemTrigger set during this visit so it cannot carry into the next entry.
		animator.ResetTrigger(noItemTrigger);
	}

	public override void OnStateDisabled()
	{
		OnDestroy();
	}

	void OnDestroy()
	{
		// Disabling reuses this cleanup; the null checks let it run after exit has already cleared
		// the subscription.
		if(_hasRegisteredCallback && _callbackCharacter != null) {
			_callbackCharacter._animator.AnimationEventTriggered -= AnimationEventCallback;
			_hasRegisteredCallback = false;
			_callbackCharacter = null;
		}


		if(animator != null) {
			animator.ResetTrigger(noItemTrigger);
		}
	}
}
