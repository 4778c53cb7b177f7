/*
 * Presents its own slots followed by those of a list of source inventories as one inventory.
 * Indices cover this inventory's capacity first, then each active source's capacity in list order,
 * so inactive sources drop out of the numbering. Source events are re-raised as this inventory's
 * own, hooked in Awake before the base setup. Most lookups stop at the first inventory that
 * answers, removals touch a single inventory, and remaining capacity and HasItemQuantity look at
 * this inventory alone.
 */
using UnityEngine;

public class ModularInventory : Inventory
{
    /// <summary>
    /// When false, Serialize returns null and Deserialize ignores its data.
    /// </summary>
    public bool SaveThisInventory = false;
    public override byte[] Serialize()
    {
        if (SaveThisInventory)
            return base.Serialize();
        return null;
    }
    public override void Deserialize(byte[] data)
    {
        if (SaveThisInventory)
            base.Deserialize(data);
    }
    public System.Collections.Generic.List<Inventory> SourceInventories = new System.Collections.Generic.List<Inventory>(); //list of inventories we manage, does not include ourselves.

    protected override void Awake()
    {
        foreach (var source in SourceInventories)
        {
            // Forwarders are attached to every listed source, active or not, and each raises
            // whatever handlers this inventory's event holds at the moment it fires.
            source.InventoryChanged += () => InventoryChanged?.Invoke();
            source.ItemCountChanged += count => ItemCountChanged?.Invoke(count);
            source.ItemAdded += (i, c) => ItemAdded?.Invoke(i, c);
            source.ItemStackAdded += s => ItemStackAdded?.Invoke(s);
            source.ItemRemoved += (i, c) => ItemRemoved?.Invoke(i, c);
            source.ItemStackRemoved += s => ItemStackRemoved?.Invoke(s);
        }
        base.Awake();
    }

    public override void RemoveItem(ItemData item, int quantity = 1, bool isInitialization = false)
    {
        // Removal needs one inventory holding the whole quantity; an amount split between this
        // inventory and a source, or across sources, is not removed.
        if (base.HasItemQuantity(item, quantity)) //does ourselves have enough ? we are special. remove from ourselves first.
        {
            base.RemoveItem(item, quantity, isInitialization);
        }
        else
        {
            foreach (var subInventory in SourceInventories) //or pick inside our source inventories
            {
                // Inactive sources are skipped and only the first source holding the full quantity
                // loses items.
                if (subInventory.gameObject.activeInHierarchy && subInventory.HasItemQuantity(item, quantity))
                {
                    subInventory.RemoveItem(item, quantity, isInitialization);
                    break;
                }
            }
        }
    }

    public override bool HasItemStack(ItemStack stack)
    {
        bool ret = base.HasItemStack(stack);
        foreach (var subInventory in SourceInventories)
        {
            // Checks every active source, with no early exit once a match is found.
            ret |= subInventory.gameObject.activeInHierarchy && subInventory.HasItemStack(stack);
        }
        return ret;
    }

    public override bool HasItemQuantity(ItemData item, int quantity)
    {
        return base.HasItemQuantity(item, quantity);    // It has to only do this one otherwise it has to go through every single item for like 3 inventory.
    }

    public override int GetStackIndex(ItemStack stack)
    {
        if (stack == null)
            return - 1;
        int totalIndex = 0;
        if (base.HasItemStack(stack))
        {
            return totalIndex + base.GetStackIndex(stack);
        }
        // With capacity 10 here and active sources of capacity 5 and 8, local index 2 in the
        // second source maps to 10 + 5 + 2 = 17.
        totalIndex += _capacity;
        foreach (var subInventory in SourceInventories)
        {
            if (subInventory.gameObject.activeInHierarchy)
            {
                if (subInventory.HasItemStack(stack))
                {
                    return totalIndex + subInventory.GetStackIndex(stack);
                }
                totalIndex += subInventory._capacity;
            }
        }
        return -1;
    }

    public override ItemStack GetItemAtIndex(int index)
    {
        int relativeIndex = index;
        // Reverses GetStackIndex: with the same capacities, index 17 passes 10 and 5 and reads
        // local index 2 of the second source.
        if (relativeIndex < _capacity)
            return base.GetItemAtIndex(relativeIndex);
        else
        {
            relativeIndex -= _capacity;
            foreach (var subInventory in SourceInventories)
            {
                if (subInventory.gameObject.activeInHierarchy)
                {
                    if(relativeIndex < subInventory._capacity)
                        return subInventory.GetItemAtIndex(relativeIndex);
                    relativeIndex -= subInventory._capacity;
                }
            }
        }
        // Indices past the total active capacity give null.
        return null;
    }

    public override System.Collections.Generic.List<ItemStack> GetItems()
    {
        System.Collections.Generic.List<ItemStack> items = new System.Collections.Generic.List<ItemStack>(base.GetItems());
        foreach (var subInventory in SourceInventories)
        {
            if (subInventory.gameObject.activeInHierarchy)
                items.AddRange(subInventory.GetItems());
        }
        return items;
    }

    public override ItemStack GetItemStack(ItemData item)
    {
        // This inventory is searched first, then active sources in list order.
        ItemStack ret = base.GetItemStack(item);
        if (ret != null)
            return ret;
        foreach (var subInventory in SourceInventories)
        {
            if (subInventory.gameObject.activeInHierarchy)
            {
                ret = subInventory.GetItemStack(item);
                if (ret != null)
                    return ret;
            }
        }
        return null;
    }

    public override int GetRemainingCapacity()
    {
        // Counts free slots of this inventory only, ignoring sources.
        return _capacity - InternalStackCount();
    }

    public override int GetStackCount()
    {
        int size = base.GetStackCount();
        foreach (var subInventory in SourceInventories)
        {
            if (subInventory.gameObject.activeInHierarchy)
                size += subInventory.GetStackCount();
        }
        return size;
    }

    public override int GetItemCount(ItemData item)
    {
        // Returns the first nonzero count, not a sum: an item held here and in a source reports
        // only the count here.
        int count = base.GetItemCount(item);
        if (count > 0)
            return count;
        foreach (var subInventory in SourceInventories)
        {
            if (subInventory.gameObject.activeInHierarchy)
            {
                count = subInventory.GetItemCount(item);
                if (count > 0)
                    return count;
            }
        }
        return 0;
    }

    /// <summary>
    /// Gives the base stack count without the sources, which the GetStackCount override adds.
    /// </summary>
    private int InternalStackCount()
    {
        return base.GetStackCount();
    }

    public override System.Collections.Generic.IEnumerator<ItemData> GetEnumerator()
    {
        // Yields an item once per unit, null stacks skipped, this inventory first and then each
        // active source in order.
        foreach (var stack in _items)
        {
            if(stack != null)
            {
                for(int i=0; i< stack.Quantity; ++i)
                {
                    yield return stack.Item;
                }
            }
        }
        foreach (var subInventory in SourceInventories)
        {
            if (subInventory.gameObject.activeInHierarchy)
            {
                foreach (var item in subInventory)
                    yield return item;
            }
        }
    }

}
