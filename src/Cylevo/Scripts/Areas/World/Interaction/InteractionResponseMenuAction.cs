using UnityEngine;

/// <summary>
/// Used to run secondary InteractionResponse actions from a menu. (E.g. Sit in the sit menu)
/// </summary>
public class InteractionResponseMenuAction : InteractionMenuAction
{
	public InteractionResponse _interactionResponse;

	// Begin by subscribing.
	protected override void OnActionStart()
	{
		// This subscribes before InteractStart, so an interaction that ends during its start still
		// stops this action.
		_interactionResponse.InteractionEnded += StopAction;
		_interactionResponse.InteractStart(parentMenu.interactingCharacter, parentMenu.interaction);
	}

	// End by unsubscribing and forcing the response to terminate if it hasn't already.
	protected override void OnActionStop()
	{
		// This unsubscribes first, so the forced InteractEnd does not call back into StopAction.
		_interactionResponse.InteractionEnded -= StopAction;
		if (_interactionResponse.running)
			_interactionResponse.InteractEnd();
	}

	private void Reset()
	{
		// Reset runs in the editor and fills the field from the same GameObject.
		_interactionResponse = GetComponent<InteractionResponse>();
	}
}
