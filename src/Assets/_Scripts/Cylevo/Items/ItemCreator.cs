/*
 * Abstract asset base for anything that yields items. It declares queries for the items it
 * produces, the odds of a given item, and average value and count.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ItemCreator : ScriptableObject
{
    public abstract List<ItemData> GetItemDatas();
    public abstract List<ItemData> GetAllCurrentlyPossibleItems();
    public abstract float GetItemDataOdds(ItemData item, float baseOdds);
    public abstract float GetAverageGlimValue();
    public abstract float GetAverageItemCount();

    private void OnInspectorGUI()
    {
    }
}
