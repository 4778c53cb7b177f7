/*
 * Main inventory that applies an item's knowledge changes and pickup effects when it is added,
 * keeps consumables out of storage, and checks requirements with spirit flowers counted by
 * property. A cheat toggle replaces the stored stacks with one 999 stack per item data entry,
 * keeping the previous stacks in a backup and restoring them when turned off.
 */
using System.Linq;
using Rewired;
using System.Collections.Generic;
using UnityEngine;

public class MainInventory : Inventory
{
   
    private List<ItemStack> _itemsBackup = new List<ItemStack>();

    /// <summary>
    /// Built once on first cheat use and reused afterwards.
    /// </summary>
    private List<ItemStack> _allItems = new List<ItemStack>();

    [HideInInspector]
    public readonly List<ItemProperty> _spiritFlowerProperty = new List<ItemProperty>() { ItemProperty.SPIRIT_FLOWER };

    public void ToggleAllItemsCheat(bool enabled)
    {
        if(_allItems.Count == 0)
            InitializeItemsDictionary();
        if (_allItems.Count == 0)
            return;
        if (enabled)
        {
            List<ItemStack> newItemList = new List<ItemStack>();
            newItemList.AddRange(_allItems);
            // Vending-machine items stay out unless that same stack is already held.
            newItemList.RemoveAll(a => a.Item.name.Contains("VendingMachine") && !_items.Contains(a));
            _itemsBackup = new List<ItemStack>(_items);
            _items = new List<ItemStack>(newItemList);
            foreach (var item in _items)
            {
                if(item.Item is DocumentData)
                    GameUtil.DocumentManager.DocumentAddedToInventory?.Invoke(item.Item as DocumentData);
            }
        }
        else
        {
            // Vending-machine stacks held during the cheat are carried into the restored list.
            _itemsBackup.AddRange(_items.FindAll(a => a.Item.name.Contains("VendingMachine")));
            _items = _itemsBackup;
            GameUtil.DocumentManager.ClearCollectedDocuments(_itemsBackup);
        }
    }

    private void InitializeItemsDictionary()
    {
        GameUtil.DataManager.UpdateLookupTables();
        foreach (var item in GameUtil.DataManager._itemDataTable.GetDatas())
        {
            _allItems.Add(new ItemStack(item,999));
            // These notifications fire once per entry while the list is built, not on each toggle.
            GameUtil.CollectionsManager.ItemAddedToInventory?.Invoke(item, 999);
            if(item is DocumentData)
                GameUtil.DocumentManager.DocumentAddedToInventory?.Invoke(item as DocumentData);
        }
        
    }
    
    public override bool AddItem(ItemData item, int quantity = 1, bool isInitialization=false)
    {
        foreach(var knowledgeChange in item._knowledges)
        {
            knowledgeChange.Apply();
        }

        // Knowledge changes apply on every add, but pickup effects only outside initialization.
        if (!isInitialization)
        {
            foreach (var data in item.AdditionalData)
            {
                if (data is IItemPickupEffect) (data as IItemPickupEffect).OnItemPickup(item);
            }
        }

        // Consumables return true without being stored, because the or stops before base.AddItem.
        return item.isConsumable || base.AddItem(item, quantity, isInitialization);
    }
    
    public override bool MeetInventoryRequirement(IInventoryRequirement requirement)
    {
        List<ItemStack> requirements = requirement.GetItemRequirements();
        //check normal items (all other than spirit flowers)
        for (int i = 0; i < requirements.Count; ++i)
        {
            ItemStack itemReq = requirements[i];
            if (itemReq.Item.IsProperty(ItemProperty.SPIRIT_FLOWER))
            {
                // Compares against the total of all spirit-flower items in the inventory from
                // GameUtil, not the required item alone.
                if(CountItemOfType(GameUtil.MainInventory._spiritFlowerProperty) < itemReq.Quantity) //check total spirit flower count
                    return false;
            }
            else
            {
                if (!HasItemQuantity(itemReq.Item, itemReq.Quantity))
                    return false;
            }
        }
        return true;
    }
}
