/*
 * A singleton that takes its spirit dictionary from the save game once loading completes and lets
 * other code read and change each spirit's state by type. GetSpiritState creates a missing entry
 * on demand, while HasFlag and the spirit queries only look at existing entries. AddFlag and
 * RemoveFlag notify listeners only when a flag actually changes.
 */
using System.Collections.Generic;
using UnityEngine;

// The spirits' states (status flags, mood buffs, meals), kept in the current save game by spirit type.
// Status flag listeners hear each change. Passengers are the spirits both ON_BOARD and WELCOMED.
public class SpiritsStateManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later duplicates destroy their game object.
    /// </summary>
    private static SpiritsStateManager _instance;

    private Dictionary<int, SpiritState> _spiritsData = new Dictionary<int, SpiritState>();
    private readonly List<IStatusFlagListener> _listeners = new List<IStatusFlagListener>();

    public static SpiritsStateManager GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            // A second manager removes its whole game object and never subscribes to save loading.
            Destroy(gameObject);
            return;
        }
        _instance = this;
        SaveManager.GetInstance().SaveGameLoadingComplete += OnSaveGameLoaded;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
            SaveManager.GetInstance().SaveGameLoadingComplete -= OnSaveGameLoaded;
        }
    }

    private void OnSaveGameLoaded(int index)
    {
        // Hands this manager to the freshly loaded save game for linking.
        SaveManager.GetInstance().CurrentSaveGame.SetupSpiritsStateManagerLink(this);
    }

    /// <summary>
    /// Passed by ref so a null dictionary is replaced in the caller too. This manager then holds
    /// the same instance, so changes made here land in the save data.
    /// </summary>
    public void CompleteSaveGameLink(ref Dictionary<int, SpiritState> spiritsData)
    {
        if (spiritsData == null)
        {
            spiritsData = new Dictionary<int, SpiritState>();
        }
        _spiritsData = spiritsData;
        foreach (SpiritState state in _spiritsData.Values)
        {
            // Null entries are skipped here; GetSpiritState recreates them when they are first
            // asked for.
            state?.Initialize();
        }
    }

    public void RefreshSpiritsStateManagerLink(SaveGame saveGame)
    {
        saveGame.RefreshSpiritsStateManagerLink(_spiritsData);
    }

    public SpiritState GetSpiritState(SpiritType type)
    {
        // A missing or null entry is built from the spirit's data and stored, so a read through
        // this method adds an entry to the saved dictionary.
        if (!_spiritsData.TryGetValue((int)type, out SpiritState state) || state == null)
        {
            state = new SpiritState(GetSpiritData(type));
            state.Initialize();
            _spiritsData[(int)type] = state;
        }
        return state;
    }

    public List<StatusFlag> GetStatusFlags(SpiritType type)
    {
        return GetSpiritState(type).GetStatusFlags();
    }

    public bool HasFlag(SpiritType type, StatusFlag flag)
    {
        // Unlike GetSpiritState, this creates no entry: an unknown spirit gives false and the
        // dictionary is left unchanged.
        return _spiritsData.TryGetValue((int)type, out SpiritState state) && state != null && state.HasStatusFlag(flag);
    }

    public void AddFlag(SpiritType type, StatusFlag flag)
    {
        List<StatusFlag> flags = GetStatusFlags(type);
        // Adding a flag that is already present does nothing and notifies no one.
        if (!flags.Contains(flag))
        {
            flags.Add(flag);
            NotifyListeners(type, flag, true);
        }
    }

    public void RemoveFlag(SpiritType type, StatusFlag flag)
    {
        // HasFlag is checked first, so removing a flag from a spirit without an entry does not
        // create one.
        if (HasFlag(type, flag))
        {
            GetStatusFlags(type).Remove(flag);
            NotifyListeners(type, flag, false);
        }
    }

    public bool IsPassenger(SpiritType type)
    {
        return HasFlag(type, StatusFlag.ON_BOARD) && HasFlag(type, StatusFlag.WELCOMED);
    }

    public List<SpiritType> GetCurrentSpirits()
    {
        List<SpiritType> spirits = new List<SpiritType>();
        foreach (KeyValuePair<int, SpiritState> pair in _spiritsData)
        {
            // Lists each spirit that has a state, except those flagged RELEASED.
            if (pair.Value != null && !pair.Value.HasStatusFlag(StatusFlag.RELEASED))
            {
                spirits.Add((SpiritType)pair.Key);
            }
        }
        return spirits;
    }

    public List<SpiritType> GetSpiritsWithFlagState(StatusFlag flag, bool onlyPassengers = false, bool hasFlag = true)
    {
        List<SpiritType> spirits = new List<SpiritType>();
        foreach (int type in _spiritsData.Keys)
        {
            // With hasFlag false, this returns spirits lacking the flag, but only among spirits
            // that already have an entry.
            if (HasFlag((SpiritType)type, flag) == hasFlag && (!onlyPassengers || IsPassenger((SpiritType)type)))
            {
                spirits.Add((SpiritType)type);
            }
        }
        return spirits;
    }

    public List<SpiritType> GetSpiritsWithFlagStates(List<StatusFlagCondition> conditions, bool onlyPassengers = false)
    {
        List<SpiritType> spirits = new List<SpiritType>();
        foreach (int type in _spiritsData.Keys)
        {
            // A spirit matches when, for each condition, having the flag equals whether the state
            // is COMPLETE; an empty condition list matches every spirit.
            if ((!onlyPassengers || IsPassenger((SpiritType)type)) && conditions.TrueForAll(c => HasFlag((SpiritType)type, c.flag) == (c.state == FlagState.COMPLETE)))
            {
                spirits.Add((SpiritType)type);
            }
        }
        return spirits;
    }

    public void ChangeMoodBuff(SpiritType type, MoodBuffData buffData, MoodChangeType changeType)
    {
        GetSpiritState(type).ChangeMoodBuff(buffData, changeType);
    }

    public MoodState GetSpiritMoodState(SpiritType type)
    {
        SpiritData data = GetSpiritData(type);
        // With no spirit data or no mood, an empty MoodData is asked instead; a missing define
        // gives MOOD_INVALID.
        MoodDefine define = (data != null && data.mood != null ? data.mood : new MoodData()).GetMoodDefine(GetSpiritState(type).mood);
        return define != null ? define.state : MoodState.MOOD_INVALID;
    }

    public HungerState GetSpiritHungerState(SpiritType type)
    {
        SpiritData data = GetSpiritData(type);
        SpiritState state = GetSpiritState(type);
        // Without food data, the spirit counts as HUNGER_FULL.
        return data != null && data.food != null ? data.food.GetHungerState(state.lastEatenFood, state.lastEatTime) : HungerState.HUNGER_FULL;
    }

    public void AddFlagListener(IStatusFlagListener listener)
    {
        if (!_listeners.Contains(listener))
        {
            _listeners.Add(listener);
        }
    }

    public void RemoveFlagListener(IStatusFlagListener listener)
    {
        _listeners.Remove(listener);
    }

    private void NotifyListeners(SpiritType type, StatusFlag flag, bool hasFlag)
    {
        // Iterates over a copy so listeners may add or remove listeners while being notified; one
        // removed during the loop is skipped by the Contains check.
        foreach (IStatusFlagListener listener in _listeners.ToArray())
        {
            if (_listeners.Contains(listener))
            {
                listener.StatusFlagChanged(type, flag, hasFlag);
            }
        }
    }

    private static SpiritData GetSpiritData(SpiritType type)
    {
        // Returns null when GameUtil.DataManager is not set.
        return GameUtil.DataManager != null ? GameUtil.DataManager.GetSpiritData(type) : null;
    }
}
