/*
 * Keeps a small rotating set of active daily quests drawn from the DataManager's monkey quest
 * table, and persists it. ActivateNewQuest filters candidates by condition sets, uniqueness,
 * cooldown and current membership, then refills the active list when enough time has passed since
 * the last completion or a prioritized candidate is waiting; AddQuestsToActiveQuests does the
 * filling. CompleteQuest consumes the required items, grants rewards and records the completion
 * time, which feeds both the cooldown list and the refill delay. Deserialize restores state by
 * quest name and subscribes ActivateNewQuest to QuestManager.Loaded, while NewSerializable seeds a
 * fresh game.
 */
using System.Collections.Generic;
using UnityEngine;

public class DailyQuestManager : SerializableObject
{
    /// <summary>
    /// Cap on active quests; every fill step in AddQuestsToActiveQuests stops once the list reaches
    /// it.
    /// </summary>
    public int _nbDailyQuestsActiveAtOnce = 3;

    [Tooltip("Quests that have just been completed cannot be added to active quests again until end of cooldown")]
    public int _questCooldownTime = 60;
    [Tooltip("New quest will be spawned in active quests x time after previous quest was finished")]
    public int _timeBeforeNewQuest = 24;

    List<DailyQuest> _activeQuests = new List<DailyQuest>();
    /// <summary>
    /// Cooldown records, pruned by UpdateRecentlyFinishedQuest once older than _questCooldownTime
    /// in _currentTime units.
    /// </summary>
    List<QuestCompletedData> _recentlyCompletedQuests = new List<QuestCompletedData>();
    /// <summary>
    /// _currentTime of the last completion; ActivateNewQuest measures the refill delay from it.
    /// </summary>
    float _timeLastQuestCompleted = 0;
    /// <summary>
    /// Every quest ever completed, kept across cooldowns; it drives uniqueness, once-only priority
    /// and the never-completed bonus.
    /// </summary>
    HashSet<DailyQuest> _completedQuests = new HashSet<DailyQuest>();

    [System.Serializable]
    public class QuestCompletedData
    {
        public DailyQuest quest;
        public float timeCompleted;

        public QuestCompletedData(DailyQuest quest, float timeCompleted)
        {
            this.quest = quest;
            this.timeCompleted = timeCompleted;
        }
    }

    /// <summary>
    /// Goes through CompleteQuest, so the required items must still be in the inventory.
    /// </summary>
    void DebugSimulateQuestCompleted(DailyQuest quest)
    {
        if (quest != null)
        {
            CompleteQuest(quest);
        }
    }

    protected override void Awake()
    {
        base.Awake();
        GameUtil.DailyQuestManager = this;
    }

    public List<DailyQuest> GetSortedActiveQuests()
    {
        // Sorting a copy leaves _activeQuests in its own order; comparing b to a puts the highest
        // adjusted priority first.
        List<DailyQuest> sortedQuests = new List<DailyQuest>(_activeQuests);
        sortedQuests.Sort(delegate (DailyQuest a, DailyQuest b)
        {
            return GetAdjustedPriorityValue(b).CompareTo(GetAdjustedPriorityValue(a));
        });

        return sortedQuests;
    }

    /// <summary>
    /// A prioritized quest that is repeatable, or once-only and never completed, gets 10,000,000
    /// added and skips the other bonus; otherwise a never-completed quest gets 50,000. Priority 5
    /// yields 10,000,005, 50,005 or 5.
    /// </summary>
    public int GetAdjustedPriorityValue(DailyQuest quest)
    {
        int adjustedPriority = quest._priority;
        if(quest._prioritize)
        {
            if(!quest._onlyPrioritizeOnce || !_completedQuests.Contains(quest))
            {
                adjustedPriority += 10000000;
                return adjustedPriority;
            }
        }

        if(!_completedQuests.Contains(quest))
        {
            adjustedPriority += 50000;
        }
        return adjustedPriority;
    }


    public void UpdateRecentlyFinishedQuest()
    {
        if(_recentlyCompletedQuests != null)
        {
            // Iterating backwards keeps RemoveAt from skipping entries. With a cooldown of 60, a
            // quest done at 100 is dropped at 161 but kept at 160.
            for (int i = _recentlyCompletedQuests.Count-1; i >= 0; i--)
            {
                if (GameUtil.DayScheduleManager._currentTime - _recentlyCompletedQuests[i].timeCompleted > _questCooldownTime)
                {
                    _recentlyCompletedQuests.RemoveAt(i);
                }
            }
        }
    }

    public void ActivateNewQuest()
    {
        List<DailyQuest> potentialQuests = GameUtil.DataManager._monkeyQuestLookupTable.GetDatas();
        
        // Candidates exclude quests whose conditions fail, that are cooling down, or that are
        // already active; active quests whose conditions no longer hold are dropped next.
        potentialQuests.RemoveAll(p => !CanEnableDailyQuest(p) || HasQuestRecentlyBeenActive(p) || _activeQuests.Contains(p));
        _activeQuests.RemoveAll(p => !CanEnableDailyQuest(p));
        

        // && binds tighter than ||: refill when the delay has passed and there is room, or
        // whenever a prioritized candidate exists. With a delay of 24, a completion at 10 and time
        // 40, 30 exceeds 24.
        if (GameUtil.DayScheduleManager._currentTime - _timeLastQuestCompleted > _timeBeforeNewQuest &&
            _activeQuests.Count < _nbDailyQuestsActiveAtOnce ||
            potentialQuests.Exists(p => p._prioritize))
        {
            potentialQuests.Reverse();
            potentialQuests.Sort(delegate (DailyQuest a, DailyQuest b)
            {
                return GetAdjustedPriorityValue(b).CompareTo(GetAdjustedPriorityValue(a));
            });
            AddQuestsToActiveQuests(potentialQuests);
        }
    }

    /// <summary>
    /// Expects candidates sorted by adjusted priority and removes the ones it takes from that list.
    /// Unstarted, unprioritized active quests are pulled out first so prioritized candidates can
    /// claim their slots.
    /// </summary>
    public void AddQuestsToActiveQuests(List<DailyQuest> potentialQuests)
    {
        List<DailyQuest> unstartedQuests = new List<DailyQuest>();
        // Remove unstarted quests to give priority to prioritized quests yet to be added
        for(int i = _activeQuests.Count-1; i >= 0; i--)
        {
            if(!HasQuestBeenStarted(_activeQuests[i]))
            {
                if(!_activeQuests[i]._prioritize)
                {
                    unstartedQuests.Add(_activeQuests[i]);
                    _activeQuests.RemoveAt(i);
                }
            }
        }

        // Add prioritized quest that have not been added yet and are not only to prioritize once
        for (int i = 0; i < potentialQuests.Count && _activeQuests.Count < _nbDailyQuestsActiveAtOnce; i++)
        {
            if(potentialQuests[i]._prioritize)
            {
                if(!potentialQuests[i]._onlyPrioritizeOnce || !_completedQuests.Contains(potentialQuests[i]))
                {
                    AddQuestToActiveQuest(potentialQuests[i], true);
                    // Removing at i and stepping back keeps the next candidate from being skipped.
                    potentialQuests.RemoveAt(i);
                    i--;
                }
            }
        }
  
        // unstartedQuests was built from the end of the active list, so reading it backwards
        // restores their original order; they return without the new-errand flag.
        for(int i = unstartedQuests.Count-1; i >= 0; i--)
        {
            if(_activeQuests.Count < _nbDailyQuestsActiveAtOnce)
            {
                if(!_activeQuests.Contains(unstartedQuests[i]))
                {
                    AddQuestToActiveQuest(unstartedQuests[i], false);
                    unstartedQuests.RemoveAt(i);
                }
            }
        }

        // Remaining slots are filled at random from the candidates left, whatever their priority.
        while (_activeQuests.Count < _nbDailyQuestsActiveAtOnce && potentialQuests.Count > 0)
        {
            int randomIndex = Random.Range(0, potentialQuests.Count);
            AddQuestToActiveQuest(potentialQuests[randomIndex], true);
            potentialQuests.RemoveAt(randomIndex);
        }
    }

    void AddQuestToActiveQuest(DailyQuest quest, bool isNewQuest)
    {
        _activeQuests.Add(quest);
        // The new-errand flag is raised only for newly picked quests never completed before.
        if (isNewQuest && !_completedQuests.Contains(quest))
        {
            GameFlagManager.GetInstance().AddFlag(GameFlag.EVENT_ONION_MONKEY_NEW_ERRAND);
        }
    }

    /// <summary>
    /// True when every required stack is held in full; a quest with nothing to collect is always
    /// completable.
    /// </summary>
    public bool CanQuestBeCompleted(DailyQuest quest)
    {
        bool canCompleteQuest = true;
        foreach (ItemStack itemStack in quest._itemsToCollect)
        {
            if (!GameUtil.MainInventory.HasItemQuantity(itemStack.Item, itemStack.Quantity))
            {
                canCompleteQuest = false;
                break;
            }

        }

        return canCompleteQuest;
    }

    /// <summary>
    /// Started means at least one unit of any required item is held; with nothing to collect this
    /// is false, so such quests can be swapped out.
    /// </summary>
    public bool HasQuestBeenStarted(DailyQuest quest)
    {
        bool questStarted = false;
        foreach(ItemStack itemStack in quest._itemsToCollect)
        {
            if(GameUtil.MainInventory.HasItemQuantity(itemStack.Item, 1))
            {
                questStarted = true;
                break;
            }
        }

        return questStarted;
    }

    /// <summary>
    /// Does nothing unless all items are held. Items are removed before rewards are added, so a
    /// reward of a required item is not consumed.
    /// </summary>
    public void CompleteQuest(DailyQuest quest)
    {
        if (CanQuestBeCompleted(quest))
        {
            _activeQuests.Remove(quest);
            _recentlyCompletedQuests.Add(new QuestCompletedData(quest, GameUtil.DayScheduleManager._currentTime));

            if(!_completedQuests.Contains(quest))
            {
                _completedQuests.Add(quest);
            }

            _timeLastQuestCompleted = GameUtil.DayScheduleManager._currentTime;
            if (quest._flagWhenCompleted != GameFlag.NONE)
            {
                GameFlagManager.GetInstance().AddFlag(quest._flagWhenCompleted);
            }
            foreach (ItemStack itemStack in quest._itemsToCollect)
            {
                GameUtil.MainInventory.RemoveItem(itemStack.Item, itemStack.Quantity);
            }

            if (quest._questItemRewards.Count > 0)
            {
                foreach (ItemStack itemReward in quest._questItemRewards)
                {
                    GameUtil.MainInventory.AddItem(itemReward.Item, itemReward.Quantity);
                    GameUtil.ActivityLog.SendItemCollectMessage(itemReward.Item, itemReward.Quantity);
                }
            }
            if (quest._questGlimsReward > 0)
            {
                GameUtil.CurrencyManager.currency += quest._questGlimsReward;
            }

            GameUtil.EventManager.FireEvent(GameEventType.ONION_MONKEY_QUEST_COMPLETED);
        }
    }

    /// <summary>
    /// Checks only the cooldown list of completed quests.
    /// </summary>
    public bool HasQuestRecentlyBeenActive(DailyQuest quest)
    {
        bool recentlyActive = false;
        foreach(QuestCompletedData questData in _recentlyCompletedQuests)
        {
            if (questData.quest == quest)
            {
                recentlyActive = true;
                break;
            }
        }

        return recentlyActive;
    }

    //Evaluates if a quest can be added to active quest.
    //A quest can be added to active quest if it's not a unique quest that has already been completed
    //and one of the quest condition sets is met
    public bool CanEnableDailyQuest(DailyQuest quest)
    {
        if (quest._isUnique && _completedQuests.Contains(quest))
            return false;

        if (quest._conditionSet.Count > 0)
        {
            bool conditionSetCompleted = false;
            // The increment evaluates set i before advancing, and the condition stops the loop at
            // the first true set; for sets false, true, x, set x is never evaluated.
            for (int i = 0; i < quest._conditionSet.Count && !conditionSetCompleted; conditionSetCompleted = quest._conditionSet[i].Evaluate(), i++) ;
            
            return conditionSetCompleted;
        }
  
        return true;
    }

    protected override void OnDestroy()
    {
        // Drops the handler Deserialize adds; removing one that was never added changes nothing.
        GameUtil.QuestManager.Loaded -= ActivateNewQuest;
        base.OnDestroy();
    }

    #region Serializable

    /// <summary>
    /// Quests are saved by name and looked up again through DataManager on load.
    /// </summary>
    public struct DailyQuestSaveData
    {
        public List<string> activeQuestNames;
        public float lastTimeQuestCompleted;
        public List<QuestCompletedDataSave> recentlyCompletedQuests;
        public HashSet<string> completedQuests;

        public DailyQuestSaveData(float lastTimeCompleted)
        {
            activeQuestNames = new List<string>();
            lastTimeQuestCompleted = lastTimeCompleted;
            recentlyCompletedQuests = new List<QuestCompletedDataSave>();
            completedQuests = new HashSet<string>();
        }
    }

    public class QuestCompletedDataSave
    {
        public string quest;
        public float timeCompleted;

        public QuestCompletedDataSave(string quest, float timeCompleted)
        {
            this.quest = quest;
            this.timeCompleted = timeCompleted;
        }
    }


    public override byte[] Serialize()
    {
        DailyQuestSaveData data = new DailyQuestSaveData(_timeLastQuestCompleted);

        if (_activeQuests != null)
        {
            foreach (DailyQuest activeQuest in _activeQuests)
            {
                data.activeQuestNames.Add(activeQuest.name);
            }
        }

        // Entries with a missing quest are left out of the save.
        foreach(QuestCompletedData quest in _recentlyCompletedQuests)
        {
            if(quest != null && quest.quest != null)
            { 
                data.recentlyCompletedQuests.Add(new QuestCompletedDataSave(quest.quest.name, quest.timeCompleted));
            }
        }

        foreach(DailyQuest quest in _completedQuests)
        {
            if(quest != null)
            {
                data.completedQuests.Add(quest.name);
            }
        }


        return DataSerializer.Serialize(data);
    }

    public override void Deserialize(byte[] data)
    {
        DailyQuestSaveData saveData = DataSerializer.Deserialize<DailyQuestSaveData>(data);
        _activeQuests.Clear();
        if (saveData.activeQuestNames != null)
        {
            // Names that DataManager no longer resolves are dropped without error.
            foreach (string questName in saveData.activeQuestNames)
            {
                if (questName != null)
                {
                    DailyQuest quest = GameUtil.DataManager.GetDailyQuest(questName);
                    if (quest)
                    {
                        _activeQuests.Add(quest);
                    }
                }
            }
        }

        _timeLastQuestCompleted = saveData.lastTimeQuestCompleted;

        _recentlyCompletedQuests.Clear();
        if (saveData.recentlyCompletedQuests != null)
        {
            foreach (QuestCompletedDataSave questData in saveData.recentlyCompletedQuests)
            {
                if (questData != null)
                {
                    DailyQuest quest = GameUtil.DataManager.GetDailyQuest(questData.quest);
                    if (quest != null)
                    {
                        _recentlyCompletedQuests.Add(new QuestCompletedData(quest, questData.timeCompleted));
                    }
                }
            }
        }

        _completedQuests.Clear();
        if(saveData.completedQuests != null)
        {
            foreach(string questName in saveData.completedQuests)
            {
                if(questName != null)
                {
                    DailyQuest quest = GameUtil.DataManager.GetDailyQuest(questName);
                    if(quest != null)
                    {
                        _completedQuests.Add(quest);
                    }
                }
            }
        }

        // Expired cooldowns are pruned at once, and the active list is refilled when QuestManager
        // raises Loaded.
        UpdateRecentlyFinishedQuest();
        GameUtil.QuestManager.Loaded += ActivateNewQuest;
    }

    public override void NewSerializable()
    {
        // Starts with no history: if the allowed quests fit under the cap all become active
        // without the new-errand flag; otherwise AddQuestsToActiveQuests picks from them in table
        // order, since this list is not sorted.
        List<DailyQuest> potentialQuests = GameUtil.DataManager._monkeyQuestLookupTable.GetDatas();
        potentialQuests.RemoveAll(p => !CanEnableDailyQuest(p));

        _activeQuests = new List<DailyQuest>();
        _completedQuests = new HashSet<DailyQuest>();
        _recentlyCompletedQuests = new List<QuestCompletedData>();
        if (potentialQuests.Count <= _nbDailyQuestsActiveAtOnce)
        {
            _activeQuests.AddRange(potentialQuests);
        } else
        {
            AddQuestsToActiveQuests(potentialQuests);
        }
    }
    #endregion
}
