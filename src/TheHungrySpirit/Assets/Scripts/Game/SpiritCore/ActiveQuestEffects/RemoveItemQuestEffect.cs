/*
 * Quest effect that removes each item the item creator yields from the main inventory and, when
 * _showInLog is set, logs each removal with a count of -1.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class RemoveItemQuestEffect : ActiveQuestEffect
{
    public bool _showInLog = true;
    public ItemCreator _item;

    public override void ApplyEffect()
    {
        IReadOnlyList<ItemData> itemsToRemove = _item.GetItemDatas();
        foreach (ItemData itemData in itemsToRemove)
        {
            GameUtil.MainInventory.RemoveItem(itemData);
            if (_showInLog)
            {
                GameUtil.ActivityLog.SendItemCollectMessage(itemData, -1);
            }
        }
    }
}
