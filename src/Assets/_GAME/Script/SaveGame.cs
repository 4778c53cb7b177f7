/*
 * Holds one playthrough's persistent state and moves it in and out of the game's managers. Paired
 * Save/Load methods copy values between its fields and the schedule, navigation, currency, boat
 * and hint managers. The flag and spirit managers instead get a ref link to the field itself,
 * which ValidateSaveGameLinks re-establishes. Savable objects keep opaque byte blobs under a long
 * hash of a string id, and map info links are grouped per destination. The conversation methods
 * pick, by occurrence type, which played-set or cooldown timestamp to read, write or clear, with
 * cooldowns measured against the day schedule's current time; ValidateSaveGame replaces null
 * collections first, since several of these methods dereference them unchecked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

[Serializable]
public class SaveGame
{
    public string _playerName = "Stella";
    public string _currentLevel = "TravelScene";
    public float _realPlayedTime;

    /// <summary>
    /// -1 marks a time that was never saved; LoadTime ignores any value that is not above zero.
    /// </summary>
    [SerializeField] 
    private float _currentTime = -1;

    [SerializeField] 
    private int _currency;

    /// <summary>
    /// Starting boat position handed to the nav system until SaveNavSystem writes a real one.
    /// </summary>
    [SerializeField] 
    private Vector2 _boatPosition = new Vector2(5f, 5f);

    [SerializeField] 
    private float _unitsTraveled = 0f;

    [SerializeField] 
    private int _questsCompleted = 0;

    public List<int> _playedOnceEverVO = new List<int>();

    [OdinSerialize]
    private List<GameFlag> _flags = new List<GameFlag>();

    [OdinSerialize]
    private Dictionary<int, SpiritState> _spiritsData = new Dictionary<int, SpiritState>();

    [SerializeField]
    private Dictionary<string, string> _boatScenes = new Dictionary<string, string>();

    [SerializeField] 
    private Dictionary<string, string> _boatScenesBuiltAtLeastOnce = new Dictionary<string, string>();

    /// <summary>
    /// Opaque serialized state of scene objects, keyed by GetSavableKeyFromId of their string id
    /// rather than by the id itself.
    /// </summary>
    [SerializeField] 
    [HideInInspector]
    private Dictionary<long, byte[]> _savableObjects =
        new Dictionary<long, byte[]>();

    [HideInInspector]
    public byte[] _mapReveal;

    [SerializeField] 
    private int _boatUpgradeIndex;
    
    [SerializeField] 
    private BoatType _boatType;

    [SerializeField]
    private HashSet<int> _onlyOnceConversationsPlayed = new HashSet<int>();

    /// <summary>
    /// Maps a conversation id to the DayScheduleManager time of its last play; CanPlayConversation
    /// measures cooldowns from it.
    /// </summary>
    [SerializeField]
    private Dictionary<int, float> _cooldownConversationPlayed = new Dictionary<int, float>();

    [SerializeField]
    private HashSet<int> _onlyOnceHintsShowed = new HashSet<int>();


    /// <summary>
    /// Excluded from the save data, so it only tracks the running session; the methods below
    /// recreate it lazily when it is null.
    /// </summary>
    [NonSerialized]
    private HashSet<int> _oncePerSessionConversationPlayed = new HashSet<int>();

    public int QuestsCompleted
    {
        get { return _questsCompleted; }
        set { _questsCompleted = value; }
    }

    public Dictionary<int, SpiritState> SpiritsData
    {
        get { return _spiritsData; }
    }

    [SerializeField] 
    private int _blueprintUpgradeIndex;

    /// <summary>
    /// Maps a destination name to its links, keyed by each link's serializationId; AddMapInfoLink
    /// creates the inner dictionary on first use.
    /// </summary>
    [OdinSerialize]
    private Dictionary<string, Dictionary<long, SavedMapInfoLink>> _savedMapInfoLinks =
        new Dictionary<string, Dictionary<long, SavedMapInfoLink>>();

    /// <summary>
    /// Replaces each null collection it checks with an empty one, so the conversation, hint and
    /// map-link methods can use them directly; fields it does not check are left as they are.
    /// </summary>
    public void ValidateSaveGame()
    {
        if (_savedMapInfoLinks == null)
        {
            _savedMapInfoLinks = new Dictionary<string, Dictionary<long, SavedMapInfoLink>>();
        }
        if (_onlyOnceConversationsPlayed == null)
        {
            _onlyOnceConversationsPlayed = new HashSet<int>();
        }

        if (_oncePerSessionConversationPlayed == null)
        {
            _oncePerSessionConversationPlayed = new HashSet<int>();
        }
        if (_onlyOnceHintsShowed == null)
        {
            _onlyOnceHintsShowed = new HashSet<int>();
        }
        if (_cooldownConversationPlayed == null)
        {
            _cooldownConversationPlayed = new Dictionary<int, float>();
        }
        
    }

    public void SaveTime(ScheduleManager scheduleManager)
    {
        _currentTime = scheduleManager._currentTime;
    }

    /// <summary>
    /// A saved time of zero or below, including the -1 default, leaves the schedule manager's clock
    /// untouched.
    /// </summary>
    public void LoadTime(ScheduleManager scheduleManager)
    {
        if (_currentTime > 0)
        {
            scheduleManager._currentTime = _currentTime;
        }
    }

    public void SaveNavSystem(NavSystem navSystem)
    {
        _boatPosition = navSystem.boatPosition;
        _unitsTraveled = navSystem.unitsTraveled;
    }

    /// <summary>
    /// Restores position and distance through InitiateNavSystem rather than setting the fields
    /// SaveNavSystem read.
    /// </summary>
    public void LoadNavSystem(NavSystem navSystem)
    {
        navSystem.InitiateNavSystem(_boatPosition, _unitsTraveled);
    }

    public void SaveCurrency(CurrencyManager currencyManager)
    {
        _currency = currencyManager.currency;
    }

    public void LoadCurrency(CurrencyManager currencyManager)
    {
        currencyManager.SetCurrencyNoEvents(_currency);
    }

    /// <summary>
    /// The dictionaries are stored as whatever the manager's properties return; no copy is made
    /// here.
    /// </summary>
    public void SaveBoatManager(BoatManager boatManager)
    {
        _boatType = boatManager.CurrentBoatType;
        _boatScenes = boatManager.BoatScenes;
        _boatScenesBuiltAtLeastOnce = boatManager.BoatScenesBuiltAtLeastOnce;
        _boatUpgradeIndex = boatManager.UpgradeIndex;

        _blueprintUpgradeIndex = boatManager.blueprintUpgradeIndex;
    }

    /// <summary>
    /// Null dictionaries are replaced with empty ones before assignment, so the boat manager never
    /// receives null from the save.
    /// </summary>
    public void LoadBoatManager(BoatManager boatManager)
    {
        boatManager.CurrentBoatType = _boatType;
        if (_boatScenes == null)
        {
            _boatScenes = new Dictionary<string, string>();
        }
        boatManager.BoatScenes = _boatScenes;
        
        if (_boatScenesBuiltAtLeastOnce == null)
        {
            _boatScenesBuiltAtLeastOnce = new Dictionary<string, string>();
        }
        boatManager.BoatScenesBuiltAtLeastOnce = _boatScenesBuiltAtLeastOnce;
        
        boatManager.UpgradeIndex = _boatUpgradeIndex;
        boatManager.blueprintUpgradeIndex = _blueprintUpgradeIndex;
    }

    public void SaveDynamicHintSystem(DynamicHintSystem dynamicHintSystem)
    {
        _onlyOnceHintsShowed = dynamicHintSystem._onlyOnceHintsShowed;
    }

    public void LoadDynamicHintSystem(DynamicHintSystem dynamicHintSystem)
    {
        dynamicHintSystem._onlyOnceHintsShowed = _onlyOnceHintsShowed;
    }

    /// <summary>
    /// Passing the field by ref lets the manager both read it and replace the list this save holds.
    /// </summary>
    public void SetupGameFlagManagerLink(GameFlagManager manager)
    {
        manager.CompleteSaveGameLink(ref _flags);
    }

    /// <summary>
    /// Null-fills first so the manager always receives a live dictionary through the ref.
    /// </summary>
    public void SetupSpiritsStateManagerLink(SpiritsStateManager manager)
    {
        if (_spiritsData == null)
        {
            _spiritsData = new Dictionary<int, SpiritState>();
        }
        manager.CompleteSaveGameLink(ref _spiritsData);
    }

    /// <summary>
    /// Asks each manager singleton that currently exists to re-link itself to this save; a manager
    /// with no instance is skipped.
    /// </summary>
    public void ValidateSaveGameLinks()
    {
        if (GameFlagManager.GetInstance() != null)
        {
            GameFlagManager.GetInstance().RefreshGameFlagManagerLink(this);
        }

        if (SpiritsStateManager.GetInstance() != null)
        {
            SpiritsStateManager.GetInstance().RefreshSpiritsStateManagerLink(this);
        }
    }

    /// <summary>
    /// The passed dictionary is stored as is, so this save and the caller then share the same
    /// object.
    /// </summary>
    public void RefreshSpiritsStateManagerLink(Dictionary<int, SpiritState> spiritData)
    {
        _spiritsData = spiritData;
    }

    public void RefreshGameFlagManagerLink(List<GameFlag> flags)
    {
        _flags = flags;
    }

    /// <summary>
    /// Inserts or overwrites, so saving the same id twice keeps only the latest bytes.
    /// </summary>
    public void UpdateSavableObjectData(string id, byte[] data)
    {
        long key = GetSavableKeyFromId(id);
        if (!_savableObjects.ContainsKey(key))
        {
            _savableObjects.Add(key, data);
        }
        else
        {
            _savableObjects[key] = data;
        }
    }

    /// <summary>
    /// An absent key yields a new empty array rather than null, so callers can test Length.
    /// </summary>
    public byte[] GetSavableObjectData(string id)
    {
        long key = GetSavableKeyFromId(id);
        if (!_savableObjects.ContainsKey(key))
        {
            return new byte[] { };
        }

        return _savableObjects[key];
    }
    
    /// <summary>
    /// Same lookup, for callers that already hold the hashed key.
    /// </summary>
    public byte[] GetSavableObjectData(long key)
    {
        if (!_savableObjects.ContainsKey(key))
        {
            return new byte[] { };
        }

        return _savableObjects[key];
    }

    /// <summary>
    /// An id with no entry is ignored.
    /// </summary>
    public void DeleteSavableObjectData(string id)
    {
        long key = GetSavableKeyFromId(id);
        if (_savableObjects.ContainsKey(key))
        {
            _savableObjects.Remove(key);
        }
    }
    
    /// <summary>
    /// Every savable-object lookup and the scene-link match in RemoveNonExistentSavedMapInfoLinks
    /// go through this one hash, so the string id itself is never stored.
    /// </summary>
    public static long GetSavableKeyFromId(string id)
    {
        return HashUtility.LongHash(id);
    }

    /// <summary>
    /// Upsert: a link whose serializationId already exists under the same destination replaces the
    /// old one.
    /// </summary>
    public void AddMapInfoLink(string destination, SavedMapInfoLink savedMapInfoLink)
    {
        Dictionary<long, SavedMapInfoLink> links = null;
        if (!_savedMapInfoLinks.ContainsKey(destination))
        {
            links = new Dictionary<long, SavedMapInfoLink>();
            _savedMapInfoLinks.Add(destination, links);
        }
        else
        {
            links = _savedMapInfoLinks[destination];
        }

        if (links.ContainsKey(savedMapInfoLink.serializationId))
        {
            links[savedMapInfoLink.serializationId] = savedMapInfoLink;
        }
        else
        {
            links.Add(savedMapInfoLink.serializationId, savedMapInfoLink);
        }
    }

    /// <summary>
    /// Does nothing unless both the destination and the id are present.
    /// </summary>
    public void RemoveMapInfoLink(string destination, long id)
    {
        if (_savedMapInfoLinks.ContainsKey(destination) &&
            _savedMapInfoLinks[destination].ContainsKey(id))
        {
            _savedMapInfoLinks[destination].Remove(id);
        }
    }

    /// <summary>
    /// Iterator body: nothing runs until the first MoveNext, an unknown destination yields no
    /// items, and changing that destination's dictionary mid-iteration makes the enumerator throw.
    /// </summary>
    public IEnumerator<SavedMapInfoLink> GetMapInfoLinks(string destination)
    {
        if (_savedMapInfoLinks.ContainsKey(destination))
        {
            foreach (var item in _savedMapInfoLinks[destination])
            {
                yield return item.Value;
            }
        }
    }

    /// <summary>
    /// Drops saved links for a destination that no MapInfoLink in the given scene list still
    /// matches.
    /// </summary>
    public void RemoveNonExistentSavedMapInfoLinks(string destination, List<MapInfoLink> mapInfosLinksInScene)
    {
        // Values are copied into a list first so that removals, when the current save game is this
        // one, do not alter the dictionary while it is being enumerated.
        var savedMapInfoLinksList = new List<SavedMapInfoLink>();
        if (!_savedMapInfoLinks.ContainsKey(destination))
        {
            return;
        }

        foreach (var item in _savedMapInfoLinks[destination])
        {
            savedMapInfoLinksList.Add(item.Value);
        }

        foreach (var savedMapInfo in savedMapInfoLinksList)
        {
            // Linear search per saved link; a saved serializationId matches only if it equals
            // GetSavableKeyFromId of a scene link's serialization ID.
            var destructible = mapInfosLinksInScene.Find(p => GetSavableKeyFromId(p._serializationID.GetSerializationID())  == savedMapInfo.serializationId);
            if (destructible == null)
            {
                // Removal goes through SaveManager's current save game rather than through this
                // instance.
                SaveManager.GetInstance().CurrentSaveGame.RemoveMapInfoLink(destination, savedMapInfo.serializationId);
            }
        }
    }

    public List<GameFlag> GetGameFlags()
    {
        return _flags;
    }

    /// <summary>
    /// A save counts as empty until the INTRO_SEQUENCE_DONE flag is set, whatever else it holds.
    /// </summary>
    public bool IsEmpty()
    {
        return !_flags.Contains(GameFlag.INTRO_SEQUENCE_DONE);
    }

    /// <summary>
    /// Keys are the SpiritType cast to int; returns null when the dictionary is null or has no
    /// entry.
    /// </summary>
    public SpiritState GetSpiritState(SpiritType type)
    {
        SpiritState spiritState = null;
        if (_spiritsData != null)
        {
            _spiritsData.TryGetValue((int) type, out spiritState);
            return spiritState;
        }

        return null;
    }

    /// <summary>
    /// Vérifie l'existance d'une conversation dans la liste de conversation déjà jouée.
    /// </summary>
    public bool HasPlayedConversation(Conversation conversation)
    {
        // ONCE_EVER and QUEST_INTRO_OUTRO share one persistent set, ONCE_PER_SESSION uses the
        // session-only set, and every other occurrence reports false.
        switch (conversation.occurance)
        {
            case ConversationOccurance.ONCE_EVER:
                if (_onlyOnceConversationsPlayed == null)
                {
                    _onlyOnceConversationsPlayed = new HashSet<int>();
                }
                return _onlyOnceConversationsPlayed.Contains(conversation.id);
            case ConversationOccurance.QUEST_INTRO_OUTRO:
                if (_onlyOnceConversationsPlayed == null)
                {
                    _onlyOnceConversationsPlayed = new HashSet<int>();
                }
                return _onlyOnceConversationsPlayed.Contains(conversation.id);
            case ConversationOccurance.ONCE_PER_SESSION:
                if (_oncePerSessionConversationPlayed == null)
                {
                    _oncePerSessionConversationPlayed = new HashSet<int>();
                }
                return _oncePerSessionConversationPlayed.Contains(conversation.id);
                
        }

        return false;
    }

    /// <summary>
    /// Vérifie l'existence OU les variables de temps dans premièrement les conversations deja jouées et secondement dans les conversations cooldown.
    /// </summary>
    public bool CanPlayConversation(Conversation conversation)
    {
        switch (conversation.occurance)
        {
            case ConversationOccurance.ONCE_EVER:
                return !_onlyOnceConversationsPlayed.Contains(conversation.id);
            case ConversationOccurance.QUEST_INTRO_OUTRO:
                // The quest manager is consulted only when the id is not yet in the played set,
                // because && short-circuits.
                return !_onlyOnceConversationsPlayed.Contains(conversation.id) && GameUtil.QuestManager.CanPlayValidationConversation(conversation);
            case ConversationOccurance.ONCE_PER_SESSION:
                if (_oncePerSessionConversationPlayed == null)
                {
                    _oncePerSessionConversationPlayed = new HashSet<int>();
                }
                return !_oncePerSessionConversationPlayed.Contains(conversation.id);
            // COOLDOWN falls through into QUEST_REMINDER; both read the same timestamp dictionary.
            case ConversationOccurance.COOLDOWN:
                // if the reminder need quest validation, if the quest is not ready to run yet, we will not even play the reminder conversation.
            case ConversationOccurance.QUEST_REMINDER:
                if (conversation.occurance == ConversationOccurance.QUEST_REMINDER && !GameUtil.QuestManager.CanPlayValidationConversation(conversation))
                {
                    return false;
                }

                // Never played means there is no cooldown to wait out.
                if (!_cooldownConversationPlayed.ContainsKey(conversation.id))
                {
                    return true;
                }
           
                // Example: played at time 100 with occuranceData 50, a check at 140 gives 40 and
                // fails, while one at 150 gives 50 and passes.
                return GameUtil.DayScheduleManager._currentTime - _cooldownConversationPlayed[conversation.id] >= conversation.occuranceData;
            // Uses the source conversation's timestamp with this conversation's own occuranceData
            // as the wait, so several conversations can throttle on one source.
            case ConversationOccurance.SHARED_COOLDOWN:
                if (conversation.sharedCooldownSource == null)
                {
                    return true;
                }
                else if (conversation.sharedCooldownSource.occurance != ConversationOccurance.COOLDOWN)
                {
                    // A source that is not COOLDOWN imposes no wait.
                    return true;
                }
                else if (!_cooldownConversationPlayed.ContainsKey(conversation.sharedCooldownSource.id))
                {
                    return true;
                }
                return GameUtil.DayScheduleManager._currentTime - _cooldownConversationPlayed[conversation.sharedCooldownSource.id] >= conversation.occuranceData;
            // MANUAL conversations are never allowed by this check; occurrences not listed fall
            // through to true.
            case ConversationOccurance.MANUAL:
                return false;
        }
        return true;
    }


    /// <summary>
    /// Sert à remettre une conversation à jouer
    /// </summary>
    public void ClearPlayedConversation(Conversation conversation)
    {
        if (conversation == null)
        {
            return;
        }
        
        switch (conversation.occurance)
        {
            case ConversationOccurance.ONCE_EVER:
                // Removing an absent id is a no-op, so clearing an unplayed conversation is
                // harmless.
                _onlyOnceConversationsPlayed.Remove(conversation.id);
                break;
            case ConversationOccurance.QUEST_INTRO_OUTRO:
                _onlyOnceConversationsPlayed.Remove(conversation.id);
                // The quest manager is notified even when the id was not in the set.
                GameUtil.QuestManager.NotifyQuestIntroOutroChanged(conversation.id);
                break;
            case ConversationOccurance.ONCE_PER_SESSION:
                if (_oncePerSessionConversationPlayed == null)
                {
                    _oncePerSessionConversationPlayed = new HashSet<int>();
                }
                _oncePerSessionConversationPlayed.Remove(conversation.id);
                break;
            case ConversationOccurance.COOLDOWN:
            case ConversationOccurance.QUEST_REMINDER:
                // Deleting the timestamp makes the next CanPlayConversation pass at once, though
                // QUEST_REMINDER still needs quest validation.
                _cooldownConversationPlayed.Remove(conversation.id);
                break;
            case ConversationOccurance.SHARED_COOLDOWN:
                if (conversation.sharedCooldownSource != null && conversation.sharedCooldownSource.occurance == ConversationOccurance.COOLDOWN)
                {
                    // Clears the shared source's timestamp, which reopens the source and every
                    // conversation sharing it.
                    _cooldownConversationPlayed.Remove(conversation.sharedCooldownSource.id);
                }

                break;
            case ConversationOccurance.MANUAL:
                break;
        }
    }

    /// <summary>
    /// Ajoute la convesation en fonction du type d'occurance dans la liste approprié.
    /// </summary>
    public void SavePlayedConversation(Conversation conversation)
    {
        // Any exception is logged and swallowed, so a failed record leaves the conversation
        // unrecorded while the caller carries on.
        try
        {
            switch (conversation.occurance)
            {
                case ConversationOccurance.ONCE_EVER:
                    if (!_onlyOnceConversationsPlayed.Contains(conversation.id))
                    {
                        _onlyOnceConversationsPlayed.Add(conversation.id);
                    }

                    break;
                case ConversationOccurance.QUEST_INTRO_OUTRO:
                    if (!_onlyOnceConversationsPlayed.Contains(conversation.id))
                    {
                        _onlyOnceConversationsPlayed.Add(conversation.id);
                        // The notification fires only on the first recording, not on replays.
                        GameUtil.QuestManager.NotifyQuestIntroOutroChanged(conversation.id);
                    }
                    break;
                case ConversationOccurance.ONCE_PER_SESSION:
                    if (_oncePerSessionConversationPlayed == null)
                    {
                        _oncePerSessionConversationPlayed = new HashSet<int>();
                    }
                    if (!_oncePerSessionConversationPlayed.Contains(conversation.id))
                    {
                        _oncePerSessionConversationPlayed.Add(conversation.id);
                    }

                    break;
                case ConversationOccurance.COOLDOWN:
                case ConversationOccurance.QUEST_REMINDER:
                    if (!_cooldownConversationPlayed.ContainsKey(conversation.id))
                    {
                        // Records the current schedule time; a replay overwrites it, restarting
                        // the cooldown.
                        _cooldownConversationPlayed.Add(conversation.id, GameUtil.DayScheduleManager._currentTime);
                    }
                    else
                    {
                        _cooldownConversationPlayed[conversation.id] = GameUtil.DayScheduleManager._currentTime;
                    }

                    break;
                case ConversationOccurance.SHARED_COOLDOWN:
                    // Stamps the source's id, so playing any sharer restarts the cooldown for all
                    // of them; without a COOLDOWN source nothing is recorded.
                    if (conversation.sharedCooldownSource != null && conversation.sharedCooldownSource.occurance == ConversationOccurance.COOLDOWN)
                    {
                        if (!_cooldownConversationPlayed.ContainsKey(conversation.sharedCooldownSource.id))
                        {
                            _cooldownConversationPlayed.Add(conversation.sharedCooldownSource.id, GameUtil.DayScheduleManager._currentTime);
                        }
                        else
                        {
                            _cooldownConversationPlayed[conversation.sharedCooldownSource.id] = GameUtil.DayScheduleManager._currentTime;
                        }
                    }

                    break;
                default:
                    break;
            }
        }
        catch
        {
            Debug.Log("Error saving " + conversation);
            Debug.Log("type " + conversation.occurance);
            Debug.Log("DayScehduleManager: " + GameUtil.DayScheduleManager);
        }
    }
}
