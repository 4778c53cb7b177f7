using UnityEngine;
using System.Collections.Generic;

public class AddItemsToInventoryOnEnable : MonoBehaviour
{
	public List<ItemStack> _items = new List<ItemStack>();
	public Inventory _inventory;

	public bool _disableActivityLogMessage = false;

	/// <summary>
	/// This runs on every enable, so re-enabling the object adds the items again.
	/// </summary>
	void OnEnable()
	{
		// If Inventory unspecified, use main.
		if (_inventory)
		{
			// A specified inventory receives the items silently, with no sound and no activity log
			// messages.
			_inventory.AddItems(_items, false);
		}
		else
		{
			GameUtil.MainInventory.AddItems(_items, false);
			// Specify audio once per bundle rather than per item. Multiple sounds may get cut off quickly, so only use one.
			AudioManager.PlaySound("Chest", "Absorb_Item");
			if (!_disableActivityLogMessage)
			{
				foreach (ItemStack item in _items)
				{
					GameUtil.ActivityLog.SendItemCollectMessage(item.Item, item.Quantity);
				}
			}
		}
	}

}
