/*
 * Empties a source inventory in one step. Each stack is spawned through _itemSpawner, or added to
 * the character's inventory with an activity-log message. When _clearInventory is set, it invokes
 * _actionBeforeClearInventory, clears the inventory, deletes its saved data and reloads it. It
 * then ends at once.
 */
using UnityEngine;
using UnityEngine.Events;

public class InventoryInteractionResponse : InteractionResponse
{
	public bool _clearInventory = true;
	public Inventory _inventory;
	public ActionOnInteract _action;
	
	public ItemSpawner _itemSpawner;

	public UnityEvent _actionBeforeClearInventory;

	public enum ActionOnInteract
	{
		SPAWN_ITEMS,
		ADD_ITEMS_TO_PLAYER_INVENTORY
	}

	protected override void OnInteractionStart()
	{
		if (_action == ActionOnInteract.SPAWN_ITEMS)
		{
			var items = _inventory.GetItems();
			foreach (var stack in items)
			{
				_itemSpawner.Spawn(stack.Item, stack.Quantity);
			}
		}
		else if (_action == ActionOnInteract.ADD_ITEMS_TO_PLAYER_INVENTORY)
		{
			var items = _inventory.GetItems();
			foreach (var stack in items)
			{
				interactingCharacter._inventory.AddItem(stack);
				GameUtil.ActivityLog.SendItemCollectMessage(stack.Item, stack.Quantity);
			}
		}

		if (_clearInventory == true)
		{
			// Invoked before Clear, so listeners run while the items are still present.
			_actionBeforeClearInventory.Invoke();
			_inventory.Clear();
			_inventory.DeleteSaveData();
			_inventory.CheckDependenciesThenLoad();
		}

		// Ends in the same call that started it; OnInteractionEnd has nothing to undo.
		InteractEnd();
	}

	protected override void OnInteractionEnd()
	{ }
}
