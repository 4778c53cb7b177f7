/*
 * Rolls every entry independently: it drops with its percentage chance, then runs its creator a
 * uniform number of times from min to max inclusive. The statistics methods mirror this, combining
 * entries as independent chances and weighting averages by drop chance times the mean of min and
 * max.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LootGroupEntry
{
    [Tooltip("All drop rate will be rolled separately and be added to the loot. The drop rate value is a percentage (0-100)")]
    [Range(0, 100)]
    public float dropRate;
    public int min, max;
    public ItemCreator item;
}

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/LootTable/LootGroupTable", order = 1)]
public class LootGroupTable : ItemCreator
{
    public List<LootGroupEntry> content;

    public override List<ItemData> GetItemDatas()
    {
        List<ItemData> ret = new List<ItemData>();
        for (int i = 0; i < content.Count; i++)
        {
            // A dropRate of 100 always passes.
            if (content[i].dropRate >= UnityEngine.Random.value * 100)
            {
                // The integer Range excludes its upper bound, hence max + 1: min 1 and max 3 give
                // 1, 2 or 3 runs.
                var number = UnityEngine.Random.Range(content[i].min, content[i].max + 1);
                for (int count = 0; count < number; count++)
                {
                    if (content[i].item.GetItemDatas() != null)
                        ret.AddRange(content[i].item.GetItemDatas());
                }
            }
        }
        return ret;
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
        List<float> notPickOddsPerLootTable = new List<float>();
        foreach (var loot in content)
            notPickOddsPerLootTable.Add(1-loot.item.GetItemDataOdds(item, loot.dropRate / 100));
        float total = 1f;
        foreach (var odd in notPickOddsPerLootTable)
            total *= odd;
        return (1-total) * baseOdds;
    }

    public override float GetAverageGlimValue()
    {
        float val = 0;
        for (int i = 0; i < content.Count; i++)
            val += content[i].dropRate * 0.005f * (content[i].min + content[i].max) * (content[i].item ? content[i].item.GetAverageGlimValue() : 0);
        return val;
    }

    public override float GetAverageItemCount()
    {
        float val = 0;
        for (int i = 0; i < content.Count; i++)
            val += content[i].dropRate * 0.005f * (content[i].min + content[i].max) * content[i].item.GetAverageItemCount();
        return val;
    }
}
