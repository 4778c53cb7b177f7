/*
 * Filters item stacks by whether a target inventory can store their item, that is, it has a stack
 * of it or a free slot; Filter keeps those stacks, InverseFilter keeps the rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryCanStoreFilter : IFilterer<ItemStack>
{
    private Inventory _targetInventory;

    public InventoryCanStoreFilter(Inventory targetInventory)
    {
        this._targetInventory = targetInventory;
    }

    public void Filter(List<ItemStack> itemsToFilter)
    {
        itemsToFilter.RemoveAll(p => !Pass(p));
    }

    public void InverseFilter(List<ItemStack> itemsToFilter)
    {
        itemsToFilter.RemoveAll(p => Pass(p));
    }

    public bool Pass(ItemStack item)
    {
        return _targetInventory.CanStore(item.Item);
    }
}
