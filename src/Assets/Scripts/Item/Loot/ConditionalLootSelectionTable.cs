/*
 * Delegates each query to the first entry whose event condition currently evaluates true, so list
 * order sets priority. Conditions are re-evaluated from the top on every call, so two calls can
 * reach different entries if conditions change between them. When no condition holds, list queries
 * return null and numeric ones return zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/LootTable/PriorityLootSelectionTable", order = 1)]
public class ConditionalLootSelectionTable : ItemCreator
{
    [Serializable]
    public class ConditionalLootTable
    {
        public EventCondition conditions;
        public ItemCreator item;
    }
    public List<ConditionalLootTable> _lootTables = new List<ConditionalLootTable>();

    public override List<ItemData> GetItemDatas()
    {
        for (int i = 0; i < _lootTables.Count; i++)
        {
            if (_lootTables[i].conditions.Evaluate())
            {
                return _lootTables[i].item.GetItemDatas();
            }
        }
        return null;
    }

    public override List<ItemData> GetAllCurrentlyPossibleItems()
    {
        foreach (var loot in _lootTables)
            if(loot.conditions.Evaluate())
                return loot.item.GetAllCurrentlyPossibleItems();
        return null;
    }

    /// <summary>
    /// True exactly when some condition holds, that is when the other queries would delegate
    /// instead of returning null or zero.
    /// </summary>
    public bool HasCurrentlyPossibleItems()
    {
        foreach (var loot in _lootTables)
            if (loot.conditions.Evaluate())
                return true;
        return false;
    }

    public override float GetItemDataOdds(ItemData item, float baseOdds)
    {
        foreach (var loot in _lootTables)
            if (loot.conditions.Evaluate())
                return loot.item.GetItemDataOdds(item, baseOdds);
        return 0;
    }

    public override float GetAverageGlimValue()
    {
        for (int i = 0; i < _lootTables.Count; i++)
        {
            if (_lootTables[i].conditions.Evaluate())
            {
                // A matching entry with no creator gives zero instead of falling through to a
                // later entry.
                if(!_lootTables[i].item)
                    return 0;
                return _lootTables[i].item.GetAverageGlimValue();
            }
        }
        return 0;
    }

    public override float GetAverageItemCount()
    {
        for (int i = 0; i < _lootTables.Count; i++)
        {
            if (_lootTables[i].conditions.Evaluate())
            {
                // Same first-match rule as GetAverageGlimValue, including the zero for a missing
                // creator.
                if (!_lootTables[i].item)
                    return 0;
                return _lootTables[i].item.GetAverageItemCount();
            }
        }
        return 0;
    }
}
