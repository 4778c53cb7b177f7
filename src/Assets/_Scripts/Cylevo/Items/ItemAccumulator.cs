/*
 * Converts repeated calls into whole items. Each AccumulateItem call adds _accumulationRate to a
 * running fraction kept per item name, and every whole unit is added to the target inventory as
 * one item. An optional cap counts the items already in the inventory, filtered or not, and adding
 * stops once that count reaches the cap. The per-name fractions go through Serialize and
 * Deserialize, so partial progress persists.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemAccumulator : SerializableObject
{
    public float _accumulationRate = 1.0f;
    /// <summary>
    /// Any negative value turns the limit off, not only -1.
    /// </summary>
    public int _maxItemCount = -1; // -1 means no limit
    public bool _useAutoInventory;
    public Inventory _targetInventory;
    public ItemStackFilter _inventoryItemFilter;
    public EventCondition _accumulationCondition;
    /// <summary>
    /// The key is the ItemData asset name, and the value is the fraction of an item still waiting
    /// to be added.
    /// </summary>
    protected Dictionary<string, float> _accumulators = new Dictionary<string, float>();

    private bool ShowItemFilter()
    {
        if (_maxItemCount > 0)
        {
            return true;
        }
        return false;
    }

    protected override void Awake()
    {
        base.Awake();
        if (_useAutoInventory)
        {
            // A Character must exist on this object or a parent, or this line throws.
            _targetInventory = GetComponentInParent<Character>()._inventory;
        }
    }

    protected virtual void OnEnable()
    {

    }

    protected virtual void OnDisable()
    {

    }

    public bool CanAddItem()
    {
        if (_maxItemCount < 0)
        {
            return true;
        }

        // Get current number of items
        List<ItemStack> items;
        // With a filter, only matching stacks count toward the cap. Without one, every stack in
        // the inventory counts.
        if (_inventoryItemFilter)
        {
            items = _targetInventory.GetFilteredItems(_inventoryItemFilter);
        }
        else
        {
            items = _targetInventory.GetItems();
        }
        int itemCount = 0;
        foreach (ItemStack stack in items)
        {
            itemCount += stack.Quantity;
        }

        // The comparison is strict. With a cap of 5 and stacks holding 3 and 2, the count is 5, so
        // no more items can be added.
        return (itemCount < _maxItemCount);
    }

    public bool AccumulateItem(ItemData item)
    {
        // Check if we can add more items
        if (CanAddItem())
        {
            bool actionTaken = false;
            if (!_accumulators.ContainsKey(item.name))
            {
                _accumulators.Add(item.name, 0);
            }
                
            // The limit is checked once per call, not once per added item. At a rate of 0.4, calls
            // give 0.4, 0.8 and then 1.2, which adds one item and leaves about 0.2. At a rate of
            // 2.5, the first call adds two items and keeps 0.5.
            _accumulators[item.name] += _accumulationRate;
            // Add items
            while (_accumulators[item.name] >= 1.0f)
            {
                _accumulators[item.name] -= 1.0f;
                _targetInventory.AddItem(item, 1);
                actionTaken = true;
            }
            return actionTaken;
        }
        // When capped, the method returns true without touching the fraction.
        return true;
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_accumulators);
    }

    public override void Deserialize(byte[] data)
    {
        _accumulators = DataSerializer.Deserialize<Dictionary<string, float>>(data);
    }

    public override void NewSerializable()
    {
        _accumulators = new Dictionary<string, float>();
    }
}
