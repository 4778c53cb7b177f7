/*
 * Asset created from the editor's asset menu, holding an inventory's trade flag, capacity and
 * starting stacks; DiffWith returns the signed difference per item against an older list.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Inventory/InventoryData", order = 0)]
public class InventoryData : ScriptableObject
{
    public bool canTradeTo = true;

    public List<ItemStack> startingItems = new List<ItemStack>();

    public int capacity = 3;

    public List<ItemStack> DiffWith(IEnumerable<IItemStack> oldItems)
    {
        if(oldItems == null)
        {
            return InventoryUtility.DiffItemStacks(startingItems, null);
        }
        else
        {
            return InventoryUtility.DiffItemStacks(startingItems, oldItems);
        }
    }
}
