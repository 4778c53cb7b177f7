/*
 * Drives a BaseSwitch from an interaction: on start it sets the switch by _toggleMode, and with
 * _toggleOnInteractionEnd it reverses that setting on end. While running it listens to the
 * interacting character's animator, so with an override animation and
 * _endInteractionWhenAnimationComplete a finished clip ends the interaction; OnInteractionEnd
 * removes that listener.
 */
using UnityEngine;

/// <summary>
/// Interaction response to toggle a switch.
/// </summary>
public class ToggleSwitchInteractionResponse : InteractionResponse
{
	public BaseSwitch _targetSwitch;

	public enum ToggleMode
	{
		FLIP,
		ON_OFF,
		OFF_ON
	}

	public ToggleMode _toggleMode;
	public bool _toggleOnInteractionEnd;
	public bool _endInteractionImmediately;
	public bool _overrideAnimation;
	public string _overrideAnimationName;
	public bool _endInteractionWhenAnimationComplete;

	// Start the interaction, toggling the target switch.
	protected override void OnInteractionStart()
	{
		switch (_toggleMode)
		{
			case(ToggleMode.FLIP):
				_targetSwitch.ToggleSwitch(!_targetSwitch.isActive);
				break;
			case(ToggleMode.ON_OFF):
				_targetSwitch.ToggleSwitch(true);
				break;
			case(ToggleMode.OFF_ON):
				_targetSwitch.ToggleSwitch(false);
				break;
		}

		// The switch is set first, so it changes even when the interaction is no longer running;
		// only the animator listener and later steps are skipped.
		if (!running)
			return;

		interactingCharacter._animator.AnimationCompleted += AnimationCompleteCallback;

		if(_endInteractionImmediately)
		{
			InteractEnd();
		}
		else
		{
			if(_overrideAnimation)
			{
				interactingCharacter._animator.Play(_overrideAnimationName);
			}
		}
	}

	protected override void OnInteractionEnd()
	{
		if(_toggleOnInteractionEnd)
		{
			// Each case undoes its start counterpart: ON_OFF turned the switch on at start and
			// turns it off here, while FLIP flips again.
			switch (_toggleMode)
			{
				case ToggleMode.FLIP:
					_targetSwitch.ToggleSwitch(!_targetSwitch.isActive);
					break;
				case ToggleMode.ON_OFF:
					_targetSwitch.ToggleSwitch(false);
					break;
				case ToggleMode.OFF_ON:
					_targetSwitch.ToggleSwitch(true);
					break;
			}
		}

		interactingCharacter._animator.AnimationCompleted -= AnimationCompleteCallback;
	}

	private void AnimationCompleteCallback(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
	{
		// Any clip that completes on the character's animator ends the interaction, not only
		// _overrideAnimationName.
		if (_overrideAnimation && _endInteractionWhenAnimationComplete)
			InteractEnd();
	}
}
