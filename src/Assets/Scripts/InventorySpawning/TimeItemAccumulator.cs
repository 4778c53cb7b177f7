/*
 * Advances item accumulators once for each in-game hour, while an accumulation condition holds.
 * PickItems fills the working list: either from existing accumulators whose items the creator can
 * still produce, or fresh from the creator when no accumulators exist. Completed items can be
 * dropped, and the list is refilled whenever it empties. The last accumulation time is saved under
 * its own key beside the base save data, and -1 means there is no baseline.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimeItemAccumulator : ItemAccumulator
{
    public ItemCreator _itemCreator;
    public bool _continueExistingAccumulatorsFirst = true;

    [Tooltip("Useful if loot table contains invalid elements, note will only try each hour")]
    public bool _removeItemsThatDontMatchFilter;

    List<ItemData> _itemsToAccumulate = new List<ItemData>();
    /// <summary>
    /// A value of -1 means no baseline. The next elapsed hour then sets the baseline one hour back,
    /// so exactly one step runs.
    /// </summary>
    float _lastAccumulateTime = -1;
    public bool _clearCompletedItems;

    protected override void OnEnable()
    {
        base.OnEnable();
        // A re-enabled component keeps its existing list and does not pick again.
        if (_itemsToAccumulate.Count == 0)
        {
            PickItems();
        }
        GameUtil.DayScheduleManager.OnHourElapsed += OnHourElapsed;
    }

    void PickItems()
    {
        // When existing accumulators are continued, ones whose item the creator can no longer
        // produce are dropped.
        if (_continueExistingAccumulatorsFirst && _accumulators.Count > 0)
        {
            var itemsNoLongerInAccumList = new List<string>();
            var possibleItems = _itemCreator.GetAllCurrentlyPossibleItems();
            foreach (var itemName in _accumulators.Keys)
            {
                var itemData = GameUtil.DataManager.GetItemData(itemName);

                if (!possibleItems.Contains(itemData))
                {
                    itemsNoLongerInAccumList.Add(itemName);
                }
            }

            // Names are collected first and removed after the loop, so the keys are not changed
            // while being enumerated.
            foreach (var itemName in itemsNoLongerInAccumList)
            {
                _accumulators.Remove(itemName);
            }

            foreach (var itemName in _accumulators.Keys)
            {
                var itemData = GameUtil.DataManager.GetItemData(itemName);
                if (!_removeItemsThatDontMatchFilter || _inventoryItemFilter.Pass(new ItemStack(itemData, 1)))
                {
                    _itemsToAccumulate.Add(itemData);
                }
            }
        }
        else if (_accumulators.Count == 0)
        {
            var items = _itemCreator.GetItemDatas();

            foreach (var item in items)
            {
                if (!_removeItemsThatDontMatchFilter || _inventoryItemFilter.Pass(new ItemStack(item, 1)))
                {
                    _itemsToAccumulate.Add(item);
                }
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameUtil.DayScheduleManager.OnHourElapsed -= OnHourElapsed;
    }

    public void OnHourElapsed(int time)
    {
        // Clearing the baseline means hours spent while the condition is false are not caught up
        // later.
        if(!_accumulationCondition.Evaluate())
        {
            _lastAccumulateTime = -1;
            return;
        }

        if(_itemsToAccumulate.Count == 0)
        {
            PickItems();
        }

        if(_lastAccumulateTime < 0)
        {
            _lastAccumulateTime = GameUtil.DayScheduleManager._currentTime - 1f;
        }
 
        // Catches up on every whole hour since the baseline. With a last time of 5 and a current
        // time of 8, it runs three steps and ends with the last time at 8.
        while(GameUtil.DayScheduleManager._currentTime - _lastAccumulateTime >= 1f)
        {
            // Iterates backwards so RemoveAt does not skip the next item.
            for(int i = _itemsToAccumulate.Count - 1; i >= 0;  i--)
            {
                var completed = AccumulateItem(_itemsToAccumulate[i]);
                if(_clearCompletedItems && completed)
                {
                    _accumulators.Remove(_itemsToAccumulate[i].name);
                    _itemsToAccumulate.RemoveAt(i);
                }
            }

            if(_itemsToAccumulate.Count == 0)
            {
                PickItems();
            }

            _lastAccumulateTime = _lastAccumulateTime + 1f;
        }
    }

    #region Serialization
    public override void Save()
    {
        var time = DataSerializer.Serialize(_lastAccumulateTime);
        SaveManager.GetInstance().CurrentSaveGame.UpdateSavableObjectData(GetSerializationID() + "_lastAccumuatedTime", time);
        base.Save();
    }

    protected override void Load()
    {
        var time = SaveManager.GetInstance().CurrentSaveGame.GetSavableObjectData(GetSerializationID() + "_lastAccumuatedTime");
        _lastAccumulateTime = DataSerializer.Deserialize<float>(time);
        // A stored 0 is treated as having no baseline, the same as -1.
        if(_lastAccumulateTime == 0f)
        {
            _lastAccumulateTime = -1f;
        }

        base.Load();
    }

    public override void NewSerializable()
    {
        base.NewSerializable();
        _lastAccumulateTime = -1f;
    }
    #endregion
}
