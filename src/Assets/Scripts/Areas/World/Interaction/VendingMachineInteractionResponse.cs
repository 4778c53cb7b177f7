using UnityEngine;

/// <summary>
/// Interaction response for vending machines. Allows players to look at a set of animated ads. The player may purchase an item, at which
/// point the vending machine animates back, playing a secondary interaction before returning to the overworld. If interrupted at any
/// point, the vending machine will fully evacuate.
/// </summary>
public class VendingMachineInteractionResponse : InteractionResponse
{
	public VendingMachineDisplay _display;
	public InputInteraction _sequenceInteraction;
	public GameObject _disablePlayerInput;

	private Character _character;

	// Start interaction, showing the display, and allowing for browsing of items.
	protected override void OnInteractionStart()
	{
		// The character is kept so the purchase callback, which receives only the item, can reach
		// it.
		_character = interactingCharacter;
		_display.ItemPurchased += OnUpgradePurchased;
		_display.Show();
		_display.Focus(interactingCharacter._controller);
		// If the display hides itself, the interaction ends.
		_display.PieceHidden += Terminate;

		GameUtil.EventManager.FireEvent(GameEventType.CUSTOM, new GenericGameEventParams("LookedAtVendingMachine"));
	}

	// When an upgrade is purchased, soft lock the player so that they may only press interact to conclude their interaction sequence.
	private void OnUpgradePurchased(ItemData item)
	{
		// A purchase made with no character recorded does nothing.
		if (_character != null)
		{
			_disablePlayerInput.SetActive(true);
			_character.ForceInteraction(_sequenceInteraction);
			// The object is activated before StartInteraction, because it may be inactive in the
			// scene.
			_sequenceInteraction.gameObject.SetActive(true);
			_sequenceInteraction.StartInteraction(_character);
		}
	}

	// When interaction ends, clear listeners.
	protected override void OnInteractionEnd()
	{
		_display.Hide();
		_display.UnFocus();
		_display.PieceHidden -= Terminate;
		_display.ItemPurchased -= OnUpgradePurchased;
	}

	private void Terminate()
	{
		// Hide in OnInteractionEnd runs before PieceHidden is unsubscribed. This check keeps
		// Terminate from ending an interaction that is not running.
		if(running)
			InteractEnd();
	}
}
