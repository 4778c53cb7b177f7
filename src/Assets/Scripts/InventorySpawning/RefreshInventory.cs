/*
 * Rebuilds a target inventory from an item creator when a trigger fires. The trigger can be game
 * time, the state of one flag, or a set of event conditions. Refresh clears the inventory, adds
 * one unit for each item data, and then either moves the timed schedule forward or toggles the
 * flag. ShouldRefresh decides for each mode. Update polls the timed mode, and FlagChanged reacts
 * for the flag and condition modes; both act only when live refresh is allowed. Saving stores the
 * next refresh time and the creator's item list, and loading adds the diff against the current
 * list before checking ShouldRefresh once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RefreshInventory : SerializableObject, IFlagListener
{
    [Serializable]
    public class RefreshSaveState
    {
        /// <summary>
        /// Holds nextRefreshTime between saves.
        /// </summary>
        public float nextResetInGameTime;
        /// <summary>
        /// Snapshot of the creator's item list at save time; Deserialize diffs the current list
        /// against it.
        /// </summary>
        public List<SerializableItemData> usedItemCreator;
    }

    [Serializable]
    public struct TimedParameters
    {
        public enum TimingMethod
        {
            /// <summary>
            /// Keeps a fixed grid of refresh times. Refresh steps the time forward by whole periods
            /// until it passes now: next 10, period 5, now 22 gives 15, then 20, then 25.
            /// </summary>
            EveryPeriod,
            /// <summary>
            /// Schedules the next refresh one period after the moment Refresh runs.
            /// </summary>
            PeriodAfterLastRefresh,
        }

        public float period;
        public TimingMethod timingMethod;
    }

    [Serializable]
    public struct FlagToggleParameters
    {
        public GameFlag flagCheck;
        public FlagState flagState;
        /// <summary>
        /// When set, each refresh flips the flag. With HAS_FLAG this removes the flag, so
        /// ShouldRefresh stays false until the flag is added again.
        /// </summary>
        public bool changeFlagStateAfterRefresh;
    }

    public enum RefreshMode
    {
        Timed,
        FlagToggle,
        Condition,        
    }

    [Serializable]
    public struct ConditionParameters
    {
        public enum ConditionCheck
        {
            AllTrue,
            AllFalse,
            AtLeastOneTrue,
            AtLeastOneFalse,
        }

        public ConditionCheck check;
        public List<EventCondition> conditions;
    }

    public Inventory targetInventory;
    public ItemCreator itemsToRefresh;

    [Tooltip("When false, only refreshes on level load. When true, this can cause UI bugs")]
    public bool refreshLive;
    /// <summary>
    /// While this handler reports running, live refreshes are skipped.
    /// </summary>
    public TradeHandler optionalBlockRefreshDuringTrade;

    public RefreshMode refreshTrigger;
    /// <summary>
    /// Read only by NewSerializable, for an object with no save data.
    /// </summary>
    public bool refreshOnFirstLoad = true;

    [Tooltip("Normal behaviour will apply any changes between specified item creator and the item creator state when the inventory was created. Set this to true if you want to prevent that (such as random quantities refresh)")]
    public bool dontApplySourceItemsDiff;

    [Space(10)]
    public TimedParameters timedParameters;
    public FlagToggleParameters flagParameters;
    public ConditionParameters conditionParameters;
        
    /// <summary>
    /// Game time after which the timed mode refreshes. A new object starts it at 0, so EveryPeriod
    /// counts its grid from time 0.
    /// </summary>
    private float nextRefreshTime;

    public void Refresh()
    {
        // Everything in the inventory is discarded, including items added since the last refresh.
        targetInventory.Clear();
        
        if(itemsToRefresh != null)
        {
            foreach (var itemData in itemsToRefresh.GetItemDatas())
            {
                // Each entry the creator returns adds one unit.
                targetInventory.AddItem(itemData, 1);
            }
        }

        if(refreshTrigger == RefreshMode.Timed)
        {
            if(timedParameters.timingMethod == TimedParameters.TimingMethod.PeriodAfterLastRefresh)
            {
                nextRefreshTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME) + timedParameters.period;
            }
            else if(timedParameters.timingMethod == TimedParameters.TimingMethod.EveryPeriod)
            {
                var currentTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);
                
                // Requires a positive period for this loop to end.
                while(nextRefreshTime < currentTime)
                {
                    nextRefreshTime += timedParameters.period;
                }
            }
        }
        
        // The flag is flipped after the items are rebuilt, so listeners see the new contents.
        if(refreshTrigger == RefreshMode.FlagToggle && flagParameters.changeFlagStateAfterRefresh)
        {
            if(GameFlagManager.GetInstance().HasFlag(flagParameters.flagCheck))
            {
                GameFlagManager.GetInstance().RemoveFlag(flagParameters.flagCheck);
            }
            else
            {
                GameFlagManager.GetInstance().AddFlag(flagParameters.flagCheck);
            }
        }
    }

    public bool ShouldRefresh()
    {
        if(refreshTrigger == RefreshMode.Timed)
        {
            // Strictly later than the stored time; equal times do not refresh.
            return GameUtil.GetCurrentTime(TimeMode.GAME_TIME) > nextRefreshTime;
        }
        else if(refreshTrigger == RefreshMode.Condition)
        {
            // Starting values decide the empty case: with no conditions, AllTrue and AllFalse
            // return true, and both AtLeast checks return false.
            bool all = true;
            bool hasOne = false;
            
            foreach (var cond in conditionParameters.conditions)
            {
                // Every condition is evaluated; the loop does not stop early.
                var evaluation = cond.Evaluate();
                
                all &= evaluation;
                hasOne |= evaluation;
            }
            
            switch(conditionParameters.check)
            {
                case ConditionParameters.ConditionCheck.AllFalse:
                    return !hasOne;
                case ConditionParameters.ConditionCheck.AllTrue:
                    return all;
                case ConditionParameters.ConditionCheck.AtLeastOneFalse:
                    return !all;
                case ConditionParameters.ConditionCheck.AtLeastOneTrue:
                    return hasOne;
            }
        }
        else if(refreshTrigger == RefreshMode.FlagToggle)
        {
            if(flagParameters.flagState == FlagState.HAS_FLAG)
            {
                return GameFlagManager.GetInstance().HasFlag(flagParameters.flagCheck);
            }
            else
            {
                return !GameFlagManager.GetInstance().HasFlag(flagParameters.flagCheck);
            }
        }

        // Reached when no mode branch returned, including a condition check value the switch does
        // not list.
        return false;
    }

    #region Serialization
    public override void NewSerializable()
    {
        // Runs when no save data exists; the refresh sets up the first schedule or flag toggle.
        if(refreshOnFirstLoad)
        {
            Refresh();
        }
    }

    public override byte[] Serialize()
    {
        RefreshSaveState save = new RefreshSaveState();
        save.nextResetInGameTime = this.nextRefreshTime;
        // Records the creator's list as it is now, so a later load can tell which items changed in
        // the source asset.
        save.usedItemCreator = new List<SerializableItemData>();
        if(itemsToRefresh != null)
        {
            foreach (var itemData in itemsToRefresh.GetItemDatas())
            {
                save.usedItemCreator.Add(new SerializableItemData(itemData));
            }
        }

        return DataSerializer.Serialize(save);
    }

    public override void Deserialize(byte[] data)
    {

        RefreshSaveState save = DataSerializer.Deserialize<RefreshSaveState>(data);
        this.nextRefreshTime = save.nextResetInGameTime;

        // Adds the result of InventoryUtility.DiffItemDatas to the loaded inventory. This needs
        // both the saved list and a creator.
        if(!dontApplySourceItemsDiff && save.usedItemCreator != null && itemsToRefresh != null)
        {
            var itemsDiff = InventoryUtility.DiffItemDatas(itemsToRefresh.GetItemDatas(), save.usedItemCreator);
            targetInventory.AddItems(itemsDiff);
        }

        // Catches up on any trigger met while the level was unloaded, whatever refreshLive is set
        // to.
        if(ShouldRefresh())
        {
            Refresh();
        }
    }
    #endregion

    #region Unity

    private void OnEnable()
    {
        // Flag changes are heard only while the component is enabled.
        GameFlagManager.GetInstance().AddFlagListener(this);
    }

    private void OnDisable()
    {
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }

    // Update is called once per frame
    void Update()
    {
        // Only the timed mode is polled each frame. Flag and condition modes are handled through
        // FlagChanged.
        if(refreshTrigger == RefreshMode.Timed)
        {
            if(ShouldLiveRefresh() && ShouldRefresh())
            {
                Refresh();
            }
        }
    }

    #endregion

    #region FlagListening
    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        // Any flag change re-evaluates the trigger, not only a change to flagCheck.
        if(refreshTrigger == RefreshMode.FlagToggle || refreshTrigger == RefreshMode.Condition)
        {
            if(ShouldLiveRefresh() && ShouldRefresh())
            {
                Refresh();
            }
        }
    }
    #endregion

    #region Utility
    private bool ShouldLiveRefresh()
    {
        if (!refreshLive)
        {
            return false;
        }
        
        if(optionalBlockRefreshDuringTrade != null && optionalBlockRefreshDuringTrade.running)
        {
            return false;
        }

        return true;
    }

    public bool IsTemporary()
    {
        return false;
    }
                
    #endregion
}
