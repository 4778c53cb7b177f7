/*
 * Runs one spirit's mood behaviour at runtime. It loads the spirit's static data and its shared
 * state on first use, builds conversation search strings from the spirit prefix and the current
 * mood band, and answers item gifts, hugs and talks with MoodActionResult values. Each time slice
 * drops expired mood buffs and keeps the hungry and starving flags and buffs matched to hunger.
 * Mood changes arrive through the state's SpiritMoodChanged event and through subscribed game
 * events. Hugs take two calls: Hug picks the hug for the current mood, and FinalizeHug applies its
 * buff only when given a successful result.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Result of a mood action. The first constructor sets only the query string; the second sets only
/// the conversation asset and leaves the string empty.
/// </summary>
public struct MoodActionResult
{
    public bool isSuccess;
    /// <summary>
    /// Tells the caller the given item should be used up. In GiveItem only the edible-food
    /// acceptance paths set it to true.
    /// </summary>
    public bool shouldConsume;
    public string conversationProperties;
    public Conversation manualConversation;

    public MoodActionResult (bool success, string aConversationProperties, bool aShouldConsume = false)
    {
        isSuccess = success;
        conversationProperties = aConversationProperties;
        manualConversation = null;
        shouldConsume = aShouldConsume;
    }

    public MoodActionResult (bool success, Conversation aManualConversation, bool aShouldConsume = false)
    {
        isSuccess = success;
        conversationProperties = "";
        manualConversation = aManualConversation;
        shouldConsume = aShouldConsume;
    }

}

/// <summary>
/// ITimeSlicedClass lets the time slice manager call ExecuteTimeSlice once Start has registered
/// this instance.
/// </summary>
public class SpiritManager : MonoBehaviour, ITimeSlicedClass
{

    /// <summary>
    /// Selects both the SpiritData asset and the shared SpiritState that TryInitialize fetches.
    /// </summary>
    public SpiritType _type;
    /// <summary>
    /// TryInitialize replaces this with the shared state from SpiritsStateManager, so any value set
    /// in the inspector does not last.
    /// </summary>
    public SpiritState _state;

    private SpiritData _data;
    /// <summary>
    /// Initializes on access, so this can be read before Awake has run.
    /// </summary>
    public SpiritData data
    {
        get
        {
            TryInitialize();
            return _data;
        }
    }

    private bool _initialized = false;

    /// <summary>
    /// Holds the mood band computed in the most recent ExecuteTimeSlice.
    /// </summary>
    [SerializeField]
    private MoodDefine _moodDefine;

    /// <summary>
    /// Maps the numeric mood through the MoodData thresholds to its band.
    /// </summary>
    public MoodState moodState
    {
        get
        {
            TryInitialize();
            return _data.mood.GetMoodDefine(_state.mood).state;
        }
    }






    /// <summary>
    /// The key holds every input that changes the built string except the spirit prefix, which
    /// stays fixed for an instance.
    /// </summary>
    private Dictionary<SpiritSearchData, string> _cachedSearchStrings = new Dictionary<SpiritSearchData, string>();

    /// <summary>
    /// When set, every "Talk" substring in newly built search strings is replaced by this keyword.
    /// </summary>
    private string _overrideTalkKeyword;
    public string overrideTalkKeyword
    {
        set
        {
            _overrideTalkKeyword = value;
        }
    }

    /// <summary>
    /// Set by Hug and read by FinalizeHug. It is cleared only after a successful finalize.
    /// </summary>
    private HugMoodAction _activeHug = null;

    /// <summary>
    /// Builds the search string "prefix moodString action" and caches it. For a prefix P, mood
    /// string M and action "Talk", the string is "P M Talk"; with an override "Ask" it becomes "P M
    /// Ask". Returns null when no SpiritData was found.
    /// </summary>
    public Conversation GetConversation(string action, Conversation previousImportantConversation = null, bool removeSpiritCalls = false)
    {
        TryInitialize();

        if (_data != null)
        {
            SpiritSearchData spiritData;
            spiritData.query = action;
            spiritData.moodState = _data.mood.GetMoodDefine(this._state.mood).state;
            spiritData.overrideTalkKeyword = _overrideTalkKeyword;

            string searchString;
            if(!_cachedSearchStrings.TryGetValue(spiritData, out searchString))
            {
                searchString = GetSpiritSpecificSearch() + " " + action;

                if (!string.IsNullOrEmpty(_overrideTalkKeyword))
                {
                    searchString = searchString.Replace("Talk", _overrideTalkKeyword);
                }

                _cachedSearchStrings.Add(spiritData, searchString);
            }

            // removeSpiritCalls chooses between the REMOVE_SPIRIT_CALLS and NONE search
            // parameters.
            return GameUtil.ConversationDatabase.Search(searchString, previousImportantConversation, removeSpiritCalls ? CDSearchParameters.REMOVE_SPIRIT_CALLS : CDSearchParameters.NONE);
        }

        return null;
    }

    /// <summary>
    /// Implementing IEquatable lets the Dictionary's default comparer call Equals(other) directly.
    /// </summary>
    private struct SpiritSearchData : System.IEquatable<SpiritSearchData>
    {
        public string query;
        public MoodState moodState;
        public string overrideTalkKeyword;

        /// <summary>
        /// Combines the fields with the 17/23 multiply-add scheme. A null override keyword adds
        /// nothing, while query must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + query.GetHashCode();
            hash = hash * 23 + moodState.GetHashCode();
            if(overrideTalkKeyword != null)
            {
                hash = hash * 23 + overrideTalkKeyword.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// String == compares by value, so equal queries built separately still hit the cache.
        /// </summary>
        public bool Equals(SpiritSearchData other)
        {
            return moodState == other.moodState
                && overrideTalkKeyword == other.overrideTalkKeyword
                && query == other.query;
        }
    }


    /// <summary>
    /// Reads _data without initializing it, so callers must have run TryInitialize first.
    /// </summary>
    private string GetSpiritSpecificSearch()
    {
        string mood = GameUtil.GetMoodSearchString(_data.mood.GetMoodDefine(this._state.mood).state);
        return _data.general._spiritPrefix + " " + mood;
    }

    #region MonoBehaviour

    private void Awake()
    {
        TryInitialize();
    }



    /// <summary>
    /// Runs once. It loads data only if none is set yet, fetches the shared state, subscribes to
    /// the game event of each mood event, registers with GameUtil, then hooks SpiritMoodChanged.
    /// The data, moodState and GetConversation members call this too, so they work before Awake.
    /// </summary>
    private void TryInitialize()
    {
        if(!_initialized)
        {
            if(_data == null)
            {
                _data = GameUtil.DataManager.GetSpiritData(_type);
            }

            _state = SpiritsStateManager.GetInstance().GetSpiritState(_type);

            foreach (MoodEvent moodEvent in _data.mood._moodEvents)
            {
                GameUtil.EventManager.SubscribeToEvent(moodEvent.gameEvent, OnMoodGameEvent);
            }

            GameUtil.AddSpiritManager(this);

            _initialized = true;

            _state.SpiritMoodChanged += OnMoodChanged;
        }
    }

    /// <summary>
    /// Undoes the registrations made in TryInitialize and Start.
    /// </summary>
    private void OnDestroy()
    {
        GameUtil.TimeSliceManager.RemoveTimeSlicedClass(this);

        foreach (MoodEvent moodEvent in _data.mood._moodEvents)
        {
            GameUtil.EventManager.UnsubscribeToEvent(moodEvent.gameEvent, OnMoodGameEvent);
        }

        GameUtil.RemoveSpiritManager(this);

        _state.SpiritMoodChanged -= OnMoodChanged;
    }

    /// <summary>
    /// Needs a Rigidbody2D on the same object, whose velocity is zeroed at start.
    /// </summary>
    private void Start()
    {
        GameUtil.TimeSliceManager.AddTimeSlicedClass(this);

        GetComponent<Rigidbody2D>().velocity = Vector2.zero;

        
    }

    #endregion

    #region Mood

    /// <summary>
    /// Sets flagWhenEcstatic once, the first time the new mood value falls in the ecstatic band.
    /// The HasFlag check stops it being added again.
    /// </summary>
    public void OnMoodChanged(float moodValue, MoodBuffStateChange changeState)
    {
        MoodDefine newState = _data.mood.GetMoodDefine(moodValue);
        if(newState.state == MoodState.MOOD_ECSTATIC && !GameFlagManager.GetInstance().HasFlag(_data.flagWhenEcstatic))
        {
            GameFlagManager.GetInstance().AddFlag(_data.flagWhenEcstatic, false);
        }
    }

    /// <summary>
    /// Returns early without a DayScheduleManager, because both buff expiry and hunger need its
    /// current time.
    /// </summary>
    public void ExecuteTimeSlice()
    {
        if(GameUtil.DayScheduleManager == null)
        {
            return;
        }

        _moodDefine = this._data.mood.GetMoodDefine(this._state.mood);
        List<MoodBuff> appliedMoodBuffs = this._state.GetAppliedMoodBuffs();

        // Remove Mood Buffs that are due
        for (int i = appliedMoodBuffs.Count - 1; i >= 0; i--)
        {
            // A buff expires once the elapsed time reaches its stay time. Applied at 100 with a
            // stay of 50, it is removed at 150. A timeApplied of 0 is never treated as expired.
            if(appliedMoodBuffs[i].data != null && appliedMoodBuffs[i].data._removeAfterTime && appliedMoodBuffs[i].timeApplied != 0 &&
                GameUtil.DayScheduleManager._currentTime - appliedMoodBuffs[i].timeApplied >= appliedMoodBuffs[i].data._timeToStayApplied)
            {
                // Removes the buff by looking its data up again by id.
                this._state.RemoveMoodBuff(GameUtil.DataManager.GetMoodBuffData(appliedMoodBuffs[i].id));
            }
        }

        // Hunger States
        HungerState hungerState = this._data.food.GetHungerState(this._state.lastEatenFood, this._state.lastEatTime);
        // While DEMO_FLOW is set, hunger has no effect: both flags and both buffs are cleared.
        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.DEMO_FLOW))
        {
            // The >= tests depend on HungerState rising with hunger, so starving is checked before
            // hungry. Each branch adds one flag and buff and removes the other.
            if (hungerState >= HungerState.HUNGER_STARVING)
            {
                SpiritsStateManager.GetInstance().AddFlag(_type, StatusFlag.STARVING);
                // The IsMoodBuffApplied checks stop the same buff being added twice across slices.
                if (!this._state.IsMoodBuffApplied(this._data.mood._starvingBuff._id))
                {
                    this._state.AddMoodBuff(this._data.mood._starvingBuff);
                }
                SpiritsStateManager.GetInstance().RemoveFlag(_type, StatusFlag.HUNGRY);
                if (this._state.IsMoodBuffApplied(this._data.mood._hungryBuff._id))
                {
                    this._state.RemoveMoodBuff(this._data.mood._hungryBuff);
                }
            }
            else if (hungerState >= HungerState.HUNGER_HUNGRY)
            {
                SpiritsStateManager.GetInstance().AddFlag(_type, StatusFlag.HUNGRY);
                if (!this._state.IsMoodBuffApplied(this._data.mood._hungryBuff._id))
                {
                    this._state.AddMoodBuff(this._data.mood._hungryBuff);
                }
                SpiritsStateManager.GetInstance().RemoveFlag(_type, StatusFlag.STARVING);
                if (this._state.IsMoodBuffApplied(this._data.mood._starvingBuff._id))
                {
                    this._state.RemoveMoodBuff(this._data.mood._starvingBuff);
                }
            }
            else
            {
                SpiritsStateManager.GetInstance().RemoveFlag(_type, StatusFlag.HUNGRY);
                if (this._state.IsMoodBuffApplied(this._data.mood._hungryBuff._id))
                {
                    this._state.RemoveMoodBuff(this._data.mood._hungryBuff);
                }
                SpiritsStateManager.GetInstance().RemoveFlag(_type, StatusFlag.STARVING);
                if (this._state.IsMoodBuffApplied(this._data.mood._starvingBuff._id))
                {
                    this._state.RemoveMoodBuff(this._data.mood._starvingBuff);
                }
            }
        }
        else
        {
            SpiritsStateManager.GetInstance().RemoveFlag(_type, StatusFlag.HUNGRY);
            if (this._state.IsMoodBuffApplied(this._data.mood._hungryBuff._id))
            {
                this._state.RemoveMoodBuff(this._data.mood._hungryBuff);
            }
            SpiritsStateManager.GetInstance().RemoveFlag(_type, StatusFlag.STARVING);
            if (this._state.IsMoodBuffApplied(this._data.mood._starvingBuff._id))
            {
                this._state.RemoveMoodBuff(this._data.mood._starvingBuff);
            }
        }

    }

    /// <summary>
    /// Returns the action result, true if succeeded (spirit is receptive to item being given), false if not
    /// </summary>
    public MoodActionResult GiveItem(ItemData item, ItemGiveCategory category, bool notify = true)
    {
        // A special reaction for this item overrides both the category and the hunger checks. It
        // succeeds without setting shouldConsume, and it records food as eaten only when the item
        // has food properties.
        SpecialItemReaction special = this._state.FindSpecialItemReaction(item);
        if(special != null)
        {
            if (item.GetData<FoodItemProperties>())
            {
                this._state.RegisterEatenFood(item);
            }
            this._state.ChangeMoodBuff(special.moodChange.moodBuff, special.moodChange.changeType);
            if(notify)
            {
                special.NotifyItemGiven();
            }

            // A set manual conversation asset takes priority over the query string.
            if(special.manualConversation)
            {
                return new MoodActionResult(true, special.manualConversation);
            }
            else
            { 
                return new MoodActionResult(true, special.conversation);
            }
        }

        // Any category other than NORMAL is refused with the general refuse conversation.
        if (category == ItemGiveCategory.NORMAL)
        {

            if (item.properties.Contains(ItemProperty.EDIBLE))
            {

                HungerState hunger = _data.food.GetHungerState(this._state.lastEatenFood, this._state.lastEatTime);

                // The spirit must be at least peckish; otherwise even edible items are refused.
                if (hunger >= HungerState.HUNGER_PECKISH)
                {
                    FoodReactionDefine reaction = _data.food.GetItemReaction(item, this._state);

                    if(item.GetData<FoodItemProperties>() == null)
                    {
                        Debug.LogError("Trying to eat an item with no food properties, will no reduce target hunger", item);
                    }

                    // With no specific reaction, the food is accepted with the default
                    // conversation and consumed.
                    if (reaction == null)
                    {
                        this._state.RegisterEatenFood(item);
                        return new MoodActionResult(true, this._data.food._defaultAcceptConversation, true);
                    }
                    else
                    {
                        // A refusal returns before RegisterEatenFood, so hunger stays unchanged.
                        if (reaction.refuseFood)
                        {
                            if (reaction.manualConversation)
                            {
                                return new MoodActionResult(false, reaction.manualConversation);
                            }
                            else
                            {
                                return new MoodActionResult(false, reaction.conversation);
                            }
                        }
                        else
                        {
                            this._state.RegisterEatenFood(item);

                            // The bonus mood change is optional and is applied only when food is
                            // accepted.
                            if(reaction.bonusMoodChange != null)
                            {
                                _state.ChangeMoodBuff(reaction.bonusMoodChange.moodBuff, reaction.bonusMoodChange.changeType);
                            }

                            if (reaction.manualConversation)
                            {
                                return new MoodActionResult(true, reaction.manualConversation, true);
                            }
                            else
                            {
                                return new MoodActionResult(true, reaction.conversation, true);
                            }
                        }
                    }
                }
                else
                {
                    return new MoodActionResult(false, this._data.food._defaultRefuseConversation);
                }
            }
            else
            {
                return new MoodActionResult(false, this._data.food._defaultRefuseConversation);
            }
        }
        else
        {
            return new MoodActionResult(false, this._data.general._refuseItemConversation);
        }
    }

    /// <summary>
    /// The first hug entry whose state matches the current mood band, or null if there is none.
    /// </summary>
    public HugMoodAction currentMoodHug
    {
        get
        {
           
            MoodState currentMood =  _data.mood.GetMoodDefine(this._state.mood).state;
            return _data.emotional._hugs.Find(p => p.state == currentMood);
        }
    }

    /// <summary>
    /// Accepts only if the hug is not set to always refuse, its buff has timed removal, and either
    /// no hug has happened yet (time 0) or more than the buff's stay time has passed. With a stay
    /// of 30 and a last hug at 100, a hug at 130 is refused and one at 131 is accepted. The buff is
    /// applied later, in FinalizeHug.
    /// </summary>
    public MoodActionResult Hug()
    {
        _activeHug = currentMoodHug;
        if (_activeHug != null)
        {
            if (!_activeHug.alwaysRefuseHug && _activeHug.moodBuff._removeAfterTime)
            {
                if (GameUtil.DayScheduleManager._currentTime - this._state._lastHugTime > _activeHug.moodBuff._timeToStayApplied
                    || this._state._lastHugTime == 0)
                {
                    this._state._lastHugTime = GameUtil.DayScheduleManager._currentTime;
                    // Fires SPIRIT_HUGGED with the spirit type name as its parameter.
                    GameUtil.EventManager.FireEvent(GameEventType.SPIRIT_HUGGED, new GenericGameEventParams(data.general._type.ToString()));

                    return new MoodActionResult(true, _activeHug._acceptHugConversation);
                }
            }

            return new MoodActionResult(false, _activeHug._refuseHugConversation);
        }
        
        return new MoodActionResult(false, _data.emotional._defaultHugRefuseConversation);

    }

    /// <summary>
    /// Does nothing on a failed result; _activeHug then stays set until the next Hug overwrites it.
    /// </summary>
    public void FinalizeHug(MoodActionResult hugResult)
    {
        if(_activeHug != null && hugResult.isSuccess)
        {
            this._state.AddMoodBuff(_activeHug.moodBuff);
            _activeHug = null;
        }
    }

    public TalkMoodAction currentMoodTalk
    {
        get
        {
            
            MoodState currentMood =  _data.mood.GetMoodDefine(this._state.mood).state;
            return _data.emotional._talks.Find(p => p.state == currentMood);
        }
    }

    /// <summary>
    /// Applies the mood change for the current band once its buff's stay time has passed since the
    /// last talk. Unlike Hug, a _lastTalkTime of 0 has no special case, so talks count only once
    /// the current time exceeds the stay time.
    /// </summary>
    public void Talk()
    {
        TalkMoodAction action = currentMoodTalk;
        if (action != null && action.moodChange.moodBuff._removeAfterTime && GameUtil.DayScheduleManager._currentTime - this._state._lastTalkTime > action.moodChange.moodBuff._timeToStayApplied)
        {
            this._state._lastTalkTime = GameUtil.DayScheduleManager._currentTime;
            this._state.ChangeMoodBuff(action.moodChange.moodBuff, action.moodChange.changeType);
        }
    }

    /// <summary>
    /// Returns HUNGER_FULL when state or data is missing, without initializing.
    /// </summary>
    public HungerState GetHungerState()
    {
        if(_state == null || _data == null)
        {
            return HungerState.HUNGER_FULL;
        }

        return data.food.GetHungerState(this._state.lastEatenFood, this._state.lastEatTime);
    }

    /// <summary>
    /// Applies every mood event whose game event matches, so duplicate entries apply their change
    /// more than once. The event argument is not read.
    /// </summary>
    private void OnMoodGameEvent(GameEventType gameEvent, IGameEventParams arg)
    {
        foreach (MoodEvent moodEvent in _data.mood._moodEvents)
        {
            if (moodEvent.gameEvent == gameEvent && moodEvent.moodChange != null)
            {
                this._state.ChangeMoodBuff(moodEvent.moodChange.moodBuff, moodEvent.moodChange.changeType);
            }
        }
    }

    #endregion
}
