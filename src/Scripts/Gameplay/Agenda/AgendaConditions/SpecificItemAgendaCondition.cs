/*
 * Passes only when the agenda has an inventory holding every item in _items; an empty list passes
 * whenever an inventory exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecificItemAgendaCondition : MonoBehaviour, IAgendaCondition
{
    public List<ItemData> _items = new List<ItemData>();

    public bool IsConditionMet(Agenda agenda)
    {
        if (agenda._inventory == null)
            return false;

        var result = true;
        // Stops at the first missing item.
        for (int i = 0; i < _items.Count && result; i++)
        {
            ItemData itemData = _items[i];
            if (!agenda._inventory.HasItem(itemData))
                result = false;
        }

        return result;
    }

    public void UpdateCondition()
    {
    }
}
