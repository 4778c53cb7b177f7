using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents the state of a spirit.
/// </summary>
[Serializable]
public class SpiritState
{
    // Record of last eaten foods by player (up to 10 foods)
    [SerializeField] float _lastEatTime;
    /// <summary>
    /// Newest first: index 0 is the most recent food. RegisterEatenFood caps the list at 10
    /// entries.
    /// </summary>
    [SerializeField] List<SerializableItemData> _lastEatenFoods = new List<SerializableItemData>();

    /// <summary>
    /// Seeded from the spirit's innate statuses in the constructor. GetStatusFlags hands out this
    /// same list.
    /// </summary>
    [SerializeField] List<StatusFlag> _statusFlags = new List<StatusFlag>();

    public float _lastHugTime;
    public float _lastTalkTime;

    [SerializeField] List<MoodBuff> _appliedMoodBuffs = new List<MoodBuff>();
    /// <summary>
    /// Without SerializeField this private field is not saved by Unity. The mood property adds it
    /// on top of CalculateMood.
    /// </summary>
    float _moodBonus;

    /// <summary>
    /// NonSerialized fields can come back null after deserialization, so Initialize recreates them.
    /// </summary>
    [NonSerialized]
    public ActionDelegate<Action<float, MoodBuffStateChange>> SpiritMoodChanged = new();

    [NonSerialized]
    public ActionDelegate<Action> NewFoodRegistered = new();


    /// <summary>
    /// Transient variables. These variables are just information built from major game changes like eating or spirit summoning.
    /// </summary>
    List<SpecialItemReaction> _specialItemReactions = new List<SpecialItemReaction>();

    /// <summary>
    /// Call after loading. It rebuilds whatever deserialization may leave null, and always empties
    /// the transient special item reactions.
    /// </summary>
    public void Initialize()
    {
        if (SpiritMoodChanged == null)
            SpiritMoodChanged = new ActionDelegate<Action<float, MoodBuffStateChange>>();

        if (_appliedMoodBuffs == null)
            _appliedMoodBuffs = new List<MoodBuff>();

        // Always reset, even when not null, because these reactions are rebuilt from game events
        // rather than saved.
        _specialItemReactions = new List<SpecialItemReaction>();

        if (_lastEatenFoods == null)
            _lastEatenFoods = new List<SerializableItemData>();

        if (NewFoodRegistered == null)
            NewFoodRegistered = new ActionDelegate<Action>();
    }

    private SpiritState() { }

    public SpiritState(SpiritData data)
    {
        // With null data the state keeps empty lists and no status flags.
        if (data == null)
            return;

        _lastEatenFoods = new List<SerializableItemData>();

        foreach (var status in data.general._innateSpiritStatus)
        {
            _statusFlags.Add(status);
        }
    }

    /// <summary>
    /// The overall character mood.
    /// </summary>
    public float mood
    {
        // Should not be accessed during the Update() calls, it is an expensive calculation.
        get
        {
            return CalculateMood() + _moodBonus;
        }
    }

    /// <summary>
    /// Returns null until something has been eaten.
    /// </summary>
    public ItemData lastEatenFood { get { return _lastEatenFoods.Count > 0 ? _lastEatenFoods[0] : null; } }
    public float lastEatTime { get { return _lastEatTime; } }

    #region methods
    /// <summary>
    /// Check if a food item has been repeated recently.
    /// </summary>
    /// <param name="item">The food item to check for repetition.</param>
    /// <param name="repeatCount">The number of times this food has to be repeated in the range to trigger this.</param>
    /// <param name="repeatRange">The range to check for repetition (if the food is eaten three times in the last X items).</param>
    /// <returns>True if the food has been repeated, otherwise false.</returns>
    public bool IsFoodRepeated(ItemData item, int repeatCount, int repeatRange)
    {
        int eatenTimes = 0;
        // Only the newest repeatRange entries are scanned. With repeatCount 3 and repeatRange 5,
        // this is true if the item is among the last 5 foods at least 3 times. A repeatCount of 0
        // or less is always true.
        for (int i = 0; i < repeatRange && i < _lastEatenFoods.Count; i++)
        {
            // Entries are stored as SerializableItemData and compared after conversion to
            // ItemData.
            if ((ItemData)_lastEatenFoods[i] == item)
                eatenTimes++;
        }

        return eatenTimes >= repeatCount;
    }

    /// <summary>
    /// Registers a new food item in the list of last eaten foods.
    /// </summary>
    /// <param name="foodItem">The food item to register.</param>
    public void RegisterEatenFood(ItemData foodItem)
    {
        // Dropping the entry at index 9 before the insert keeps the list at 10 when it starts with
        // exactly 10.
        if (_lastEatenFoods.Count >= 10)
            _lastEatenFoods.RemoveAt(9);

        // Inserting at index 0 keeps the newest-first order that IsFoodRepeated and lastEatenFood
        // rely on.
        _lastEatenFoods.Insert(0, foodItem);
        _lastEatTime = GameUtil.GetCurrentTime(TimeMode.GAME_TIME);

        ActionDelegateOverride.Invoke(NewFoodRegistered);
    }

    /// <summary>
    /// Check if the spirit has a specific status flag.
    /// </summary>
    /// <param name="flag">The status flag to check for.</param>
    /// <returns>True if the spirit has the specified status flag, otherwise false.</returns>
    public bool HasStatusFlag(StatusFlag flag)
    {
        return _statusFlags.Contains(flag);
    }

    /// <summary>
    /// Get the list of spirit's status flags.
    /// </summary>
    /// <returns>The list of spirit's status flags.</returns>
    public List<StatusFlag> GetStatusFlags()
    {
        // Returns the live list, so changes made by callers change this state.
        return _statusFlags;
    }

    /// <summary>
    /// Calculates the overall mood of the spirit based on applied mood buffs.
    /// </summary>
    /// <returns>The calculated mood value.</returns>
    public float CalculateMood()
    {
        // Debug flags replace the buff sum and are checked in this order, so the first one set
        // wins. The mood property still adds _moodBonus.
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_ALL_SPIRITS_ECSTATIC))
            return 100.0f;

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_ALL_SPIRITS_HAPPY))
            return 50.0f;

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_ALL_SPIRITS_CONTENT))
            return 0.0f;

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_ALL_SPIRITS_SAD))
            return -50.0f;

        if (GameFlagManager.GetInstance().HasFlag(GameFlag.DEBUG_ALL_SPIRITS_VERYSAD))
            return -100.0f;

        // Plain sum. For example, buffs of +20 and -5 give 15. Buffs whose data is null add
        // nothing.
        float baseMood = 0.0f;

        // Every applied buff adds its value
        foreach (var buff in _appliedMoodBuffs)
        {
            if (buff.data != null)
                baseMood += buff.data._value;
        }

        return baseMood;
    }

    /// <summary>
    /// Checks if a mood buff with the specified ID is applied to the spirit.
    /// </summary>
    /// <param name="id">The ID of the mood buff to check.</param>
    /// <returns>True if the mood buff is applied, otherwise false.</returns>
    public bool IsMoodBuffApplied(long id)
    {
        for (int i = 0, count = _appliedMoodBuffs.Count; i < count; i++)
        {
            if (_appliedMoodBuffs[i].id == id)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if a mood buff of a specific category is applied to the spirit.
    /// </summary>
    /// <param name="category">The category of mood buff to check.</param>
    /// <returns>True if a mood buff of the specified category is applied, otherwise false.</returns>
    public bool HasBuffInCategoryApplied(MoodCategory category)
    {
        // Null entries and entries with null data are logged and skipped instead of throwing.
        // Category NONE never counts as a match.
        for (int i = 0; i < _appliedMoodBuffs.Count; i++)
        {
            if (_appliedMoodBuffs[i] == null)
            {
                Debug.LogError("Null mood buff data");
            }
            else if (_appliedMoodBuffs[i].data == null)
            {
                Debug.LogError("Null mood buff data with id " + _appliedMoodBuffs[i].id);
            }
            else if (_appliedMoodBuffs[i].data._category == category && category != MoodCategory.NONE)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Get the list of applied mood buffs.
    /// </summary>
    /// <returns>The list of applied mood buffs.</returns>
    public List<MoodBuff> GetAppliedMoodBuffs()
    {
        // Returns the live list, not a copy.
        return _appliedMoodBuffs;
    }
    #endregion


    #region state manipulation
    /// <summary>
    /// Changes the mood buff applied to the spirit.
    /// </summary>
    /// <param name="buffData">The MoodBuffData to be added or removed.</param>
    /// <param name="changeType">The type of change to apply (ADD or REMOVE).</param>
    public void ChangeMoodBuff(MoodBuffData buffData, MoodChangeType changeType)
    {
        // Any other change type does nothing.
        if (changeType == MoodChangeType.ADD)
        {
            AddMoodBuff(buffData);
        }
        else if (changeType == MoodChangeType.REMOVE)
        {
            RemoveMoodBuff(buffData);
        }
    }

    /// <summary>
    /// Adds a mood buff to the spirit.
    /// </summary>
    /// <param name="buffData">The MoodBuffData to be added.</param>
    public void AddMoodBuff(MoodBuffData buffData)
    {
        if (buffData != null)
        {
            // A buff with the same id is never added twice. Instead its timeApplied is refreshed
            // and no mood event fires.
            if (!IsMoodBuffApplied(buffData._id))
            {
                // Only one buff per category is kept, except for NONE. A new buff in an occupied
                // category replaces the old one.
                if (!HasBuffInCategoryApplied(buffData._category))
                {
                    // Add new buff normally
                    _appliedMoodBuffs.Add(new MoodBuff(buffData));
                    ActionDelegateOverride.Invoke(SpiritMoodChanged, CalculateMood(), MoodBuffStateChange.NEW);
                }
                else
                {
                    // Remove and add buff again (in case of stacked buffs that should not be added) so the timer gets renewed
                    MoodBuff existingSimilarCategorizedMoodBuff = _appliedMoodBuffs.Find((p) => p.data._category == buffData._category && buffData._category != MoodCategory.NONE);
                    // The replaced buff is dropped and the new one is added at the end, with a
                    // RENEWAL event instead of NEW.
                    _appliedMoodBuffs.Remove(existingSimilarCategorizedMoodBuff);
                    _appliedMoodBuffs.Add(new MoodBuff(buffData));
                    ActionDelegateOverride.Invoke(SpiritMoodChanged, CalculateMood(), MoodBuffStateChange.RENEWAL);
                }
            }
            else
            {
                foreach (var buff in _appliedMoodBuffs) // Renew buff time -- food buffs are renewed each time so if food is eaten again the player does not have to wait the extra X hours for all buffs to go away.
                {
                    if (buff.id == buffData._id)
                        buff.timeApplied = GameUtil.DayScheduleManager._currentTime; // Resets buff time to the current time.
                }
            }
        }
    }

    /// <summary>
    /// Removes a mood buff from the spirit.
    /// </summary>
    /// <param name="buffData">The MoodBuffData to be removed.</param>
    public void RemoveMoodBuff(MoodBuffData buffData)
    {
        if (buffData != null && IsMoodBuffApplied(buffData._id))
        {
            // Removes every entry with this id. The EXPIRED event fires only when at least one was
            // applied.
            _appliedMoodBuffs.RemoveAll((p) => p.id == buffData._id);
            ActionDelegateOverride.Invoke(SpiritMoodChanged, CalculateMood(), MoodBuffStateChange.EXPIRED);
        }
    }

    /// <summary>
    /// Adds a special item reaction to this state.
    /// </summary>
    /// <param name="itemReaction"> The item reaction to be added.</param>
    public void AddSpecialItemReaction(SpecialItemReaction itemReaction)
    {
        // Duplicates are allowed. Remove takes out only the first equal entry.
        _specialItemReactions.Add(itemReaction);
    }

    /// <summary>
    /// Removes a special item reaction from this state.
    /// </summary>
    /// <param name="itemReaction">The item reaction to be removed.</param>
    public void RemoveSpecialItemReaction(SpecialItemReaction itemReaction)
    {
        _specialItemReactions.Remove(itemReaction);
    }

    /// <summary>
    /// Gets the reaction to the specified item, if it exists.
    /// </summary>
    /// <param name="item">The item whose reaction is to be obtained.</param>
    public SpecialItemReaction FindSpecialItemReaction(ItemData item)
    {
        // Returns the first reaction whose IsValidItem accepts the item, or null if none does.
        return _specialItemReactions.Find((p) => p.IsValidItem(item));
    }
    #endregion
}
