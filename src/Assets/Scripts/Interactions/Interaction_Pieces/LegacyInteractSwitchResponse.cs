using UnityEngine;

/// <summary>
/// Wraps an InteractSwitch and polls it each frame to end the interaction.
/// </summary>
public class LegacyInteractSwitchResponse : InteractionResponse
{
	public InteractSwitch _interactSwitch;

	private bool _initialized;

	protected override void OnInteractionStart()
	{
		_interactSwitch.InteractStart(interactingCharacter._behaviourManager, interactingCharacter._inventory);
		_initialized = true; //Protect against case where settings interactStart and interactionComplete at the same time would trigger the Update before exit
	}

	void Update()
	{
		// All three checks must hold: the switch is done, it was started by this run, and the
		// interaction is still active.
		if (_interactSwitch.IsInteractionDone() && _initialized && running)
		{
			InteractEnd();
		}
	}

	protected override void OnInteractionEnd()
	{
		if (_interactSwitch.IsInteractionDone() == false)
		{
			//If end coroutine triggered, skip to end. Otherwise natural end.
			_interactSwitch.InteractEnd(interactingCharacter._behaviourManager, interactingCharacter._inventory);
		}

		// Reset so Update can't end the interaction before the next start.
		_initialized = false;
	}
}
