/*
 * Picks exactly one entry by weighted random choice, each entry's weight being its odd over the
 * sum of all odds. Item odds and the averages use the same normalized weights, summing each
 * child's result scaled by its share.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LootSelectionEntry
{
    [Tooltip("Odd represent the chances this entry has to be picked. Can be anything as it is relative to the other odds. Only one will be picked.")]
    public float odd;
    public float percentage;
    public ItemCreator item;
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/LootTable/LootSelectionTable", order = 1)]
public class LootSelectionTable : ItemCreator
{
    public List<LootSelectionEntry> content;

    public override List<ItemData> GetItemDatas()
    {
        float total = 0;
        for (int i = 0; i < content.Count; i++)
            total += content[i].odd;
        // The roll is walked down the list by subtracting odds: odds 1 and 3 with a roll of 2.5
        // skip the first, leave 1.5 and pick the second.
        float random = UnityEngine.Random.value * total;
        for (int i = 0; i < content.Count; i++)
        {
            if(content[i].odd >= random)
            {
                return content[i].item.GetItemDatas();
            }
            random -= content[i].odd;
        }
        // Reached with an empty list; if every odd is zero the roll is zero and the first entry is
        // picked.
        return null;
    }

    private void UpdateValues()
    {
        float total = 0;
        for (int i = 0; i < content.Count; i++)
            total += content[i].odd;
        for (int i = 0; i < content.Count; i++)
            content[i].percentage = content[i].odd / total * 100;
    }

    public override List<ItemData> GetAllCurrentlyPossibleItems()
    {
        List<ItemData> ret = new List<ItemData>();
        foreach (var item in content)
        {
            var items = item.item.GetAllCurrentlyPossibleItems();
            for (int i = 0; items != null && i < items.Count; i++)
            {
                if (!ret.Contains(items[i]))
                {
                    ret.Add(items[i]);
                }
            }
        }
        return ret;
    }

    public override float GetItemDataOdds(ItemData item, float baseOdds)
    {
        float total = 0;
        foreach (var loot in content)
            total += loot.odd;
        float ret = 0;
        foreach (var loot in content)
            ret += loot.item.GetItemDataOdds(item, loot.odd / total);
        return ret * baseOdds;
    }

    public override float GetAverageGlimValue()
    {
        float ret = 0;
        float total = 0;
        for (int i = 0; i < content.Count; i++)
            total += content[i].odd;
        for (int i = 0; i < content.Count; i++)
            ret += (content[i].odd / total) * (content[i].item ? content[i].item.GetAverageGlimValue() : 0);
        return ret;
    }

    public override float GetAverageItemCount()
    {
        float ret = 0;
        float total = 0;
        for (int i = 0; i < content.Count; i++)
            total += content[i].odd;
        for (int i = 0; i < content.Count; i++)
            ret += (content[i].odd / total) * (content[i].item ? content[i].item.GetAverageItemCount() : 0);
        return ret;
    }
}
