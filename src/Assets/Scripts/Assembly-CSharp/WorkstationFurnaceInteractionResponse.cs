/*
 * Opens the recipe choice display for the interacting character. Choosing a recipe adds one of
 * each required item to the container, notifies the minigame and disables the furnace trigger.
 * Hiding the display ends the interaction.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class WorkstationFurnaceInteractionResponse : InteractionResponse
{
	public WorkstationRecipeTable _recipeTable;
	public WorkstationTransformationChoiceDisplay _display;
	public WorkstationMinigame _minigame;
	public GameObject _furnaceTrigger;

	public Container _itemContainer;

	protected override void OnInteractionStart()
	{
		_display._recipeTable = _recipeTable;
		_display.TransformationChosen += OnTransformationChosen;
		_display.Show();
		_display.Focus(interactingCharacter._controller);
		_display.PieceHidden += Terminate;
	}

	void OnTransformationChosen(List<ItemData> requiredItems)
	{
		foreach(ItemData item in requiredItems) {
			_itemContainer.AddItem(item, 1, false);
		}

		_minigame.ItemCommited();

		_furnaceTrigger.SetActive(false);

		// Unsubscribing here means only the first choice per interaction is applied.
		_display.TransformationChosen -= OnTransformationChosen;
	}

	protected override void OnInteractionEnd()
	{
		_display.TransformationChosen -= OnTransformationChosen;
		_display.Hide();
		_display.UnFocus();
	}

	void Terminate()
	{
		// The guard keeps a hide after the interaction has already ended from ending it again.
		if(running) {
			InteractEnd();
		}
	}
}
