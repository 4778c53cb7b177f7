/*
 * While enabled, listens for item pickups and accumulates each picked item that matches, provided
 * the accumulation condition holds when the event arrives.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PickedItemAccumulator : ItemAccumulator
{
    public List<ItemData> _validItems = new List<ItemData>();
    [Tooltip("Any item with any of those property will increment the counter")]
    public List<ItemProperty> _itemProperties = new List<ItemProperty>();
    public bool _useSpecificItems = false;

    public bool _useFilter = false;
    public BaseItemFilter _itemFilter;

    protected override void OnEnable()
    {
        base.OnEnable();
        GameUtil.EventManager.SubscribeToEvent(GameEventType.ITEM_PICKED_UP, OnItemPickup);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.ITEM_PICKED_UP, OnItemPickup);
    }

    void OnItemPickup(GameEventType eventType, IGameEventParams param)
    {
        CraftItemsGameEventParams craftParam = param as CraftItemsGameEventParams;
        // Pickup events whose parameters are not craft-item parameters are ignored.
        if (craftParam != null)
        {
            if (!_accumulationCondition.Evaluate())
                return;
            for (int i = 0; i < craftParam.items.Count; i++)
            {
                ItemData item = craftParam.items[i];
                // Three ways to match: the specific list when _useSpecificItems is on, any shared
                // property when it is off, or the filter when _useFilter is on; the filter only
                // adds matches and never rejects one.
                if ((_useSpecificItems && _validItems.Contains(item))
                        || (!_useSpecificItems && item.properties.Any(p => _itemProperties.Contains(p)))
                        || (_useFilter && _itemFilter.Pass(new ItemStack(item, 1))))
                {
                    AccumulateItem(item);
                }
            }
        }
    }
}
