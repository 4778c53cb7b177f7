/*
 * Runs the quest system. At Awake it gathers the quest nodes of one graph set into lookup tables,
 * and on Start or after a save game finishes loading it restores each node's saved progress and
 * status, then re-evaluates every node. CalculateQuestStatus works out a status and
 * ChangeQuestStatus applies it: it unlocks conversations, initiates or terminates progress
 * listening, fires celebration events, and cascades to dependent quests, composite sub-quests and
 * effects. Nodes report progress through OnQuestProgressChanged, which feeds back into the same
 * UpdateQuest path. Statuses are kept by id in _savedQuestStatus and move backwards only when
 * regression is allowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

#pragma warning disable CS0612
/// <summary>
/// Much of the logic compares QuestStatus values with &lt;, &lt;= and &gt;=, so it relies on the
/// declared order of that enum; reordering its members changes which transitions count as progress
/// and which count as regression.
/// </summary>
public class QuestManager : SerializableObject {
    /// <summary>
    /// Calls UpdateId on every quest node in all graphs, both the flag-gated override sets and the
    /// default list, so nodes in sets that Awake will not select get their ids refreshed too.
    /// </summary>
    private void UpdateAllNodeIds ()
    {
        foreach (ConditionalQuestGraphs conditionalGraphs in _questGraphsOverride)
        {
            foreach (QuestGraph graph in conditionalGraphs.questGraphs)
            {
                UpdateAllGraphNodeIds(graph);
            }
        }

        foreach (QuestGraph graph in _questGraphs)
        {
            UpdateAllGraphNodeIds(graph);
        }
    }

    private void UpdateAllGraphNodeIds (QuestGraph graph)
    {
        foreach (BaseQuest quest in graph.GetBaseQuests())
        {
            quest.UpdateId();
        }
    }

    ///////////////////////////////////////////////////////////////////////////
    // MONOBEHAVIOUR FUNCTIONS
    ///////////////////////////////////////////////////////////////////////////
    protected override void Awake()
    {
        base.Awake();

        GameUtil.QuestManager = this;

        // Only the first override set whose flag is set replaces _questGraphs, because of the
        // break; if no flag matches, the default list is used.
        foreach (ConditionalQuestGraphs conditionalGraph in _questGraphsOverride)
        {
            if(GameFlagManager.GetInstance().HasFlag(conditionalGraph.flag))
            {
                _questGraphs = conditionalGraph.questGraphs;
                break;
            }
        }

        foreach (QuestGraph graph in _questGraphs)
        {
            List<BaseQuest> questNodes = graph.GetBaseQuests();
            _questNodes.AddRange(questNodes);

            // Graphs with INVALID or NONE spirit still add their quests to _questNodes but get no
            // spirit list, so GetSpiritQuests returns an empty list for those values.
            if (graph._spiritType != SpiritType.INVALID && graph._spiritType != SpiritType.NONE)
            {
                int spirit = (int)graph._spiritType;
                if (!_spiritQuests.ContainsKey(spirit))
                {
                    _spiritQuests.Add(spirit, new List<BaseQuest>());
                }
                _spiritQuests[spirit].AddRange(questNodes);
            }

            foreach (BaseQuest quest in questNodes)
            {
                // _questDependencies is a reverse index: the key pairs a prerequisite quest with a
                // status, and the value lists the quests whose GetDependencies name that pair, so
                // ChangeQuestStatus can find which quests to re-evaluate when a quest reaches that
                // status.
                foreach (QuestRequirement requirement in quest.GetDependencies())
                {
                    if (!_questDependencies.ContainsKey(requirement))
                    {
                        _questDependencies.Add(requirement, new List<BaseQuest>());
                    }

                    _questDependencies[requirement].Add(quest);
                }

                if(quest is CompositeQuest)
                {
                    CompositeQuest cQuest = quest as CompositeQuest;
                    foreach(BaseQuest subQuest in cQuest.GetSubQuests())
                    {
                        subQuest.parentQuest = cQuest;
                    }
                }

                // On a duplicate id the first node stays in _questIdMap, and GetQuestById never
                // returns the later one. The later node stays in _questNodes and the dependency
                // index, and it shares the id-keyed saved status and progress.
                if (_questIdMap.ContainsKey(quest.id))
                {
                    Debug.LogError("CRITICAL ERROR: Two quest nodes have the same id (" + quest.name +")", quest);
                    continue;
                }
                _questIdMap.Add(quest.id, quest);
            }
        }

        // Loading a save first sets _questsProgressStopped so progress callbacks are ignored while
        // data changes, then InitializeQuests rebuilds every status once loading completes.
        SaveManager.GetInstance().SaveGameLoadingStarted += StopQuestsProgress;
        SaveManager.GetInstance().SaveGameLoadingComplete += LoadQuestsProgress;
    }

    /// <summary>
    /// One entry per spirit key in _spiritQuests, cast back to SpiritType, so only spirits that
    /// have at least one registered graph appear.
    /// </summary>
    public List<SpiritType> GetQuestSpiritTypes()
    {
        List<SpiritType> returnVal = new List<SpiritType>();

        foreach(int spiritKey in _spiritQuests.Keys)
        {
            returnVal.Add((SpiritType)spiritKey);
        }

        return returnVal;
    }

    /// <summary>
    /// The first status evaluation happens here, after Awake has built the indexes.
    /// </summary>
    protected virtual void Start()
    {
        InitializeQuests();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameUtil.QuestManager = null;

        // Only initiated nodes are terminated and unsubscribed, which matches ChangeQuestStatus
        // subscribing a node at the same moment it initiates it.
        for (int i = 0; i < _questNodes.Count; ++i)
        {
            if (_questNodes[i] != null && _questNodes[i].isInitiated)
            {
                _questNodes[i].Terminate(true);
                _questNodes[i].QuestProgressChanged -= OnQuestProgressChanged;
            }
        }

        SaveManager.GetInstance().SaveGameLoadingComplete -= LoadQuestsProgress;
    }

    /// <summary>
    /// Refreshes every node's blob in _progressDatas, the dictionary that Serialize returns.
    /// </summary>
    public void SaveQuestsProgress ()
    {
        for (int i = 0; i < _questNodes.Count; ++i)
        {
            SaveQuestProgress(_questNodes[i]);
        }
    }

    private void LoadQuestsProgress(int saveGameId)
    {
        InitializeQuests();
    }

    private void StopQuestsProgress(int saveGameId)
    {
        _questsProgressStopped = true;
    }

    public override void NewSerializable()
    {
        _progressDatas = new Dictionary<int, byte[]>();
    }

    /// <summary>
    /// QuestsCompleted is refreshed from the tracker first. Statuses are written under their own
    /// key, the serialization id plus "_savedQuestStatus", apart from the progress blobs that
    /// Serialize returns.
    /// </summary>
    public override void Save()
    {
        SaveManager.GetInstance().CurrentSaveGame.QuestsCompleted = _trackQuestProgressData.GetNumberCompletedQuests();

        byte[] tempData = DataSerializer.Serialize(_savedQuestStatus);
        SaveManager.GetInstance().CurrentSaveGame.UpdateSavableObjectData(GetSerializationID() + "_savedQuestStatus", tempData);

        base.Save();
    }

    protected override void Load()
    {
        byte[] data = SaveManager.GetInstance().CurrentSaveGame.GetSavableObjectData(GetSerializationID() + "_savedQuestStatus");
        _savedQuestStatus = DataSerializer.Deserialize<Dictionary<int, QuestStatus>>(data);

        // A null result is replaced by an empty map, so every quest then counts as having no saved
        // status.
        if (_savedQuestStatus == null)
        {
            _savedQuestStatus = new Dictionary<int, QuestStatus>();
        }
        base.Load();
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_progressDatas);
    }

    public override void Deserialize(byte[] data)
    {
        _progressDatas = DataSerializer.Deserialize<Dictionary<int, byte[]>>(data);
    }

    /// <summary>
    /// Adds or overwrites the quest's entry with its current SaveProgress blob; null quests are
    /// ignored.
    /// </summary>
    private void SaveQuestProgress (BaseQuest quest)
    {
        if (quest == null)
        {
            return;
        }

        if (!_progressDatas.ContainsKey(quest.id))
        {
            _progressDatas.Add(quest.id, null);
        }
        _progressDatas[quest.id] = quest.SaveProgress();
    }

    /// <summary>
    /// The division is done on integers before the cast, so the result is truncated: 7 completed of
    /// 30 gives 700 / 30 = 23, not 23.33. Completed comes from the given save or the current one,
    /// but the total always comes from this manager's tracker. Min caps the result at 100 when
    /// completed exceeds the total.
    /// </summary>
    public float GetPercentOfQuestsCompleted(SaveGame savegame = null)
    {
        int completedQuests;
        if (savegame != null)
        {
            completedQuests = savegame.QuestsCompleted;

        }
        else
        {
            completedQuests = SaveManager.GetInstance().CurrentSaveGame.QuestsCompleted;

        }
        int totalQuests = this._trackQuestProgressData.GetTotalNumberQuests();
        return Mathf.Min(100f, (float)(completedQuests * 100 / totalQuests));
    }

    /// <summary>
    /// Reads the live _questStatus, not the saved map; null quests and quests not evaluated since
    /// the last Clean count as INACTIVE.
    /// </summary>
    public QuestStatus GetQuestStatus (BaseQuest quest)
    {
        if (quest != null)
        {
            if (!_questStatus.ContainsKey(quest))
            {
                return QuestStatus.INACTIVE;
            }
            else
            {
                return _questStatus[quest];
            }
        }
        return QuestStatus.INACTIVE;
    }

    /// <summary>
    /// Counts only COMPLETE; SKIP and other finishing statuses are not included.
    /// </summary>
    public int GetNumberOfCompletedQuests()
    {
        int completedCount = 0;
        foreach (QuestStatus questStatus in this._questStatus.Values)
        {
            if (questStatus == QuestStatus.COMPLETE)
            {
                completedCount++;
            }
        }
        return completedCount;
    }

    /// <summary>
    /// Covers the spirits currently held. It skips spirits at or above PASSENGER_TRESHOLD and
    /// quests whose name ends in "_Mood". The completed filter reads each quest's own questStatus
    /// rather than this manager's map.
    /// </summary>
    public int GetTotalNumberOfSpiritQuests(bool onlyGetCompletedQuests = false)
    {
        int totalSpiritQuestNum = 0;

        List<SpiritType> currentSpirits = SpiritsStateManager.GetInstance().GetCurrentSpirits();
        for (int i = 0; i < currentSpirits.Count; ++i)
        {
            SpiritType spirit = currentSpirits[i];

            if ((int)spirit >= (int)SpiritType.PASSENGER_TRESHOLD)
            {
                continue;
            }

            var spiritQuests = GetSpiritQuests(spirit);
            for (int questIndex = 0; questIndex < spiritQuests.Count; ++questIndex)
            {
                BaseQuest quest = spiritQuests[questIndex];
                if (quest.name.EndsWith("_Mood"))
                {
                    continue;
                }

                if (!onlyGetCompletedQuests || quest.questStatus == QuestStatus.COMPLETE)
                {
                    ++totalSpiritQuestNum;
                }
            }
        }

        return totalSpiritQuestNum;
    }

    /// <summary>
    /// Works out a target status without applying it; ChangeQuestStatus applies it. During
    /// initialization it returns the saved status unchanged, so restoring a save never re-runs
    /// requirement checks or objective evaluation.
    /// </summary>
    private QuestStatus CalculateQuestStatus (BaseQuest questNode, bool isInitialization)
    {
        // The starting point is the persisted status by id. GetQuestStatus below reads the live
        // map instead, and the two differ after Clean until a status is applied.
        QuestStatus result = _savedQuestStatus.ContainsKey(questNode.id) ? _savedQuestStatus[questNode.id] : QuestStatus.INACTIVE;

        if (isInitialization)
        {
            return result;
        }
        
        // Recalculation keeps a disabled quest disabled; only a forced status change moves it out.
        if (result == QuestStatus.DISABLED)
        {
            return QuestStatus.DISABLED;
        }

        bool fReqsMet = true;

        // Requirements are checked only while the saved status is none of these five. A quest that
        // is already introduced, active, validating, skipping or complete is therefore not sent
        // back when a prerequisite later drops below its required status.
        if (result != QuestStatus.INTRODUCTION && result != QuestStatus.ACTIVE && result != QuestStatus.VALIDATION && result != QuestStatus.SKIP_CONVERSATION && result != QuestStatus.COMPLETE)
        {
            List<QuestRequirement> requirements = questNode.GetRequirements();
            for (int i = 0; i < requirements.Count; ++i)
            {
                // Each requirement needs its quest at or above the given status, by enum order.
                if (GetQuestStatus(requirements[i].quest) < requirements[i].status)
                {
                    fReqsMet = false;
                    break;
                }
            }
        }

        if (!fReqsMet)
        {
            // With prerequisites unmet, the pre-complete mode decides. Trackless modes stay
            // INACTIVE and TRACK watches progress. The two SKIP modes jump ahead only if the
            // objective already passes. Any other mode falls through and is treated as if the
            // requirements were met.
            switch (questNode._preCompleteMode)
            {
                case QuestPreCompleteMode.DONT_TRACK:
                case QuestPreCompleteMode.TRACKLESS_SKIP_SILENTLY:
                case QuestPreCompleteMode.TRACKLESS_SKIP_WITH_CONVERSATION:
                    return QuestStatus.INACTIVE;
                case QuestPreCompleteMode.TRACK:
                    return QuestStatus.TRACKING;
                case QuestPreCompleteMode.SKIP_SILENTLY:
                    if (!questNode.EvaluateQuest())
                    {
                        return QuestStatus.TRACKING;
                    }
                    return QuestStatus.SKIP;
                case QuestPreCompleteMode.SKIP_WITH_CONVERSATION:
                    if (!questNode.EvaluateQuest())
                    {
                        return QuestStatus.TRACKING;
                    }
                    return QuestStatus.SKIP_CONVERSATION_WAIT;
                default:
                    break;
            }
        }

        // Once the live status is COMPLETE or later, an unplayed skip conversation on a
        // SKIP_WITH_CONVERSATION quest gives SKIP_CONVERSATION; in every other case the result is
        // COMPLETE.
        if (GetQuestStatus(questNode) >= QuestStatus.COMPLETE)
        {
            if (questNode._preCompleteMode == QuestPreCompleteMode.SKIP_WITH_CONVERSATION
                && questNode._skipConversation != null && !SaveManager.GetInstance().CurrentSaveGame.HasPlayedConversation(questNode._skipConversation))
            {
                return QuestStatus.SKIP_CONVERSATION;
            }
            return QuestStatus.COMPLETE;
        }

        bool fQuestPassed = questNode.EvaluateQuest();
        QuestStatus curQuestStatus = GetQuestStatus(questNode);

        // Ignore this step if we are already at a point we don't need to modify again
        if (curQuestStatus <= QuestStatus.TRACKING)
        {
            if (fQuestPassed)
            {
                // Example: a SKIP_SILENTLY quest that passes while still INACTIVE becomes SKIP,
                // and the same quest passing while TRACKING becomes COMPLETE.
                if (questNode._preCompleteMode == QuestPreCompleteMode.SKIP_SILENTLY || questNode._preCompleteMode == QuestPreCompleteMode.TRACKLESS_SKIP_SILENTLY)
                {
                    // Technically means we completed the quest outside of the tracker
                    // Only mark this as skip not complete
                    if (curQuestStatus == QuestStatus.INACTIVE)
                    {
                        return QuestStatus.SKIP;
                    }

                    return QuestStatus.COMPLETE;
                }
                else if (questNode._preCompleteMode == QuestPreCompleteMode.SKIP_WITH_CONVERSATION
                    || questNode._preCompleteMode == QuestPreCompleteMode.TRACKLESS_SKIP_WITH_CONVERSATION)
                {
                    return QuestStatus.SKIP_CONVERSATION;
                }
            }

            // An unplayed introduction holds the quest at INTRODUCTION.
            // NotifyQuestIntroOutroChanged re-runs this calculation for live quests whose
            // conversation id it receives.
            if (questNode._introduction != null && !SaveManager.GetInstance().CurrentSaveGame.HasPlayedConversation(questNode._introduction))
            {
                return QuestStatus.INTRODUCTION;
            }
        }

        // A quest left at SKIP_CONVERSATION_WAIT moves on to SKIP_CONVERSATION here, once none of
        // the earlier checks has returned.
        if (curQuestStatus == QuestStatus.SKIP_CONVERSATION_WAIT)
        {
            return QuestStatus.SKIP_CONVERSATION;
        }

        if (!fQuestPassed && curQuestStatus <= QuestStatus.ACTIVE)
        {
            // If we don't have an introduction we can only be active or tracking
            // Tracking can be skipped silently regardless, so in either of these cases return active
            return QuestStatus.ACTIVE;
        }

        // A passing quest must still play its validation conversation, if it has one, before it
        // can be COMPLETE.
        if (questNode._validation != null && !SaveManager.GetInstance().CurrentSaveGame.HasPlayedConversation(questNode._validation))
        {
            return QuestStatus.VALIDATION;
        }

        return QuestStatus.COMPLETE;
    }

    /// <summary>
    /// True for any conversation in the unlock set, and that set also holds introductions,
    /// reminders and skip conversations, not only validations.
    /// </summary>
    public bool CanPlayValidationConversation(Conversation conversation)
    {
        return _unlockQuestConversation.Contains(conversation);
    }

    /// <summary>
    /// Writes the status to both the saved and the live map and returns the status actually stored.
    /// Example: saved ACTIVE, requested TRACKING, no regression: it returns ACTIVE and the live map
    /// also gets ACTIVE.
    /// </summary>
    private QuestStatus TryUpdateQuestStatus(BaseQuest questNode, QuestStatus newStatus, bool allowRegression)
    {
        if (_savedQuestStatus.ContainsKey(questNode.id))
        {
            if (!allowRegression && _savedQuestStatus[questNode.id] > newStatus)
            {
                newStatus = _savedQuestStatus[questNode.id];
            }
            else
            {
                _savedQuestStatus[questNode.id] = newStatus;
            }
        }
        else
        {
            _savedQuestStatus.Add(questNode.id, newStatus);
        }

        if (!_questStatus.ContainsKey(questNode))
        {
            _questStatus.Add(questNode, newStatus);
        }
        else
        {
            _questStatus[questNode] = newStatus;
        }

        return newStatus;
    }

    /// <summary>
    /// Callbacks are dropped while a save is loading. Otherwise the blob is stored on every change,
    /// and listeners hear about the progress before any status change.
    /// </summary>
    public void OnQuestProgressChanged(BaseQuest quest)
    {
        if (_questsProgressStopped)
        {
            return;
        }

        bool fQuestPassed = quest.EvaluateQuest();
        SaveQuestProgress(quest);
        ActionDelegateOverride.Invoke(QuestProgressChanged, quest);

        // Unfinished progress only moves achievements forward. A passing objective goes through
        // UpdateQuest, whose COMPLETE path reports the achievement as complete.
        if (!fQuestPassed)
        {
            UpdateAchievement(quest, false);
        }

        if (fQuestPassed)
        {
            UpdateQuest(quest, false, true);
        }
    }

    private void UpdateAchievement(BaseQuest quest, bool isComplete)
    {
        List<AchievementQuestEffect> achievementsToUpdate = quest.GetAchievementQuestEffects();
        foreach (AchievementQuestEffect achievement in achievementsToUpdate)
        {
            achievement.UpdateAchievement(quest, isComplete);
        }
    }

    /// <summary>
    /// Only live quests are matched. They are gathered into a separate list first because
    /// UpdateQuest can add to or remove from _liveQuestNodes, and changing a HashSet while
    /// enumerating it throws.
    /// </summary>
    public void NotifyQuestIntroOutroChanged(int conversationId)
    {
        List<BaseQuest> questsToUpdate = new List<BaseQuest>();
        foreach (BaseQuest quest in _liveQuestNodes)
        {
            if (quest._introduction != null && quest._introduction.id == conversationId)
            {
                questsToUpdate.Add(quest);
            }
            else if (quest._validation != null && quest._validation.id == conversationId)
            {
                questsToUpdate.Add(quest);
            }
            else if (quest._skipConversation != null && quest._skipConversation.id == conversationId)
            {
                questsToUpdate.Add(quest);
            }
        }

        for (int i = 0; i < questsToUpdate.Count; ++i)
        {
            UpdateQuest(questsToUpdate[i], false, true);
        }
    }

    /// <summary>
    /// Sets the status directly, then recalculates from it. With isInitialization false, that
    /// recalculation can move the quest on, for example from a forced ACTIVE to VALIDATION when its
    /// objective already passes.
    /// </summary>
    public void ForceChangeQuestStatus(BaseQuest quest, bool isInitialization, bool fireQuestEvents, QuestStatus newStatus, bool allowRegression)
    {
        ChangeQuestStatus(quest, isInitialization, fireQuestEvents, newStatus, allowRegression);
        UpdateQuest(quest, isInitialization, fireQuestEvents);
    }

    /// <summary>
    /// Two passes: every quest gets its new status first, so each recalculation in the second pass
    /// sees the whole batch's new statuses rather than a partly updated set.
    /// </summary>
    public void ForceChangeQuestsStatus(List<BaseQuest> quests, bool isInitialization, bool fireQuestEvents, QuestStatus newStatus, bool allowRegression)
    {
        foreach (BaseQuest quest in quests)
        {
            if (quest == null)
            {
                continue;
            }

            ChangeQuestStatus(quest, isInitialization, fireQuestEvents, newStatus, allowRegression);
        }

        foreach (BaseQuest quest in quests)
        {
            if (quest == null)
            {
                continue;
            }

            UpdateQuest(quest, isInitialization, fireQuestEvents);
        }
    }

    /// <summary>
    /// Applies a status and all its side effects. Recursion through UpdateQuest ends because a call
    /// that changes nothing returns at the early exit below.
    /// </summary>
    private void ChangeQuestStatus(BaseQuest quest, bool isInitialization, bool fireQuestEvents, QuestStatus newStatus, bool allowRegression)
    {
        // DISABLED bypasses the regression guard, so a quest that is already further along can
        // still be disabled.
        if (newStatus == QuestStatus.DISABLED)
        {
            allowRegression = true;
        }

        QuestStatus oldStatus = GetQuestStatus(quest);
        newStatus = TryUpdateQuestStatus(quest, newStatus, allowRegression);

        // Without regression, an equal or lower status counts as no change, so the events and side
        // effects below run only on forward moves or allowed regressions.
        if (newStatus == oldStatus || (allowRegression == false && oldStatus >= newStatus))
        {
            // No change, ignore
            return;
        }

        ActionDelegateOverride.Invoke(QuestStatusChanged, quest, newStatus);

        // _liveQuestNodes holds quests in progress: INACTIVE, COMPLETE and DISABLED leave it, and
        // every other status joins it.
        switch (newStatus)
        {
            case QuestStatus.INACTIVE:
            case QuestStatus.COMPLETE:
            case QuestStatus.DISABLED:
                {
                    if (_liveQuestNodes.Contains(quest))
                    {
                        _liveQuestNodes.Remove(quest);
                    }
                }
                break;
            default:
                {
                    if (!_liveQuestNodes.Contains(quest))
                    {
                        _liveQuestNodes.Add(quest);
                    }
                }
                break;
        }

        // Reached only when regression was allowed and the status really dropped. Each threshold
        // clears the conversations played after that stage so they can play again.
        if (oldStatus >= newStatus)
        {
            if (newStatus <= QuestStatus.TRACKING)
            {
                // Untracking a quest should clear any played quest dialogue associated
                if (quest._introduction)
                {
                    SaveManager.GetInstance().CurrentSaveGame.ClearPlayedConversation(quest._introduction);
                }

                // Intro is shown before the quest is activated, so we need to reset any progress made
                // otherwise counters will be ahead of the player's experience
                quest.LoadProgress(null);
                SaveQuestProgress(quest);
            }

            if (newStatus <= QuestStatus.COMPLETE)
            {
                // Remove any skip conversations from progress on regression
                if (quest._skipConversation)
                {
                    SaveManager.GetInstance().CurrentSaveGame.ClearPlayedConversation(quest._skipConversation);
                }
            }

            if (newStatus <= QuestStatus.SKIP_CONVERSATION)
            {
                // Remove any validations from progress on regression
                if (quest._validation)
                {
                    SaveManager.GetInstance().CurrentSaveGame.ClearPlayedConversation(quest._validation);
                }
            }

            if (newStatus <= QuestStatus.ACTIVE)
            {
                // Remove any reminders from progress on regression
                if (quest._reminder)
                {
                    SaveManager.GetInstance().CurrentSaveGame.ClearPlayedConversation(quest._reminder);
                }
            }
        }

        // && binds tighter than ||, so ACTIVE always turns progress tracking on, even for
        // DONT_TRACK quests. Any other status tracks only when the mode is not DONT_TRACK, the
        // status sorts below SKIP and it is not DISABLED.
        bool shouldProgressUpdate = quest._preCompleteMode != QuestPreCompleteMode.DONT_TRACK
            && newStatus < QuestStatus.SKIP
            && newStatus != QuestStatus.DISABLED
            || newStatus == QuestStatus.ACTIVE;
        // Subscribing goes with Initiate and unsubscribing goes with Terminate, keyed on
        // isInitiated, so a node is not subscribed twice by this code.
        if (!quest.isInitiated && shouldProgressUpdate)
        {
            quest.QuestProgressChanged += OnQuestProgressChanged;
            quest.Initiate();
        }
        else if (quest.isInitiated && !shouldProgressUpdate)
        {
            quest.QuestProgressChanged -= OnQuestProgressChanged;
            quest.Terminate(true);
        }

        // All four conversations are withdrawn first, and the blocks below unlock only the one
        // that matches the new status.
        if (quest._introduction != null && _unlockQuestConversation.Contains(quest._introduction))
        {
            _unlockQuestConversation.Remove(quest._introduction);
        }
        if (quest._validation != null && _unlockQuestConversation.Contains(quest._validation))
        {
            _unlockQuestConversation.Remove(quest._validation);
        }
        if (quest._reminder != null && _unlockQuestConversation.Contains(quest._reminder))
        {
            _unlockQuestConversation.Remove(quest._reminder);
        }
        if (quest._skipConversation != null && _unlockQuestConversation.Contains(quest._skipConversation))
        {
            _unlockQuestConversation.Remove(quest._skipConversation);
        }

        if (newStatus == QuestStatus.INTRODUCTION && quest._introduction != null && !_unlockQuestConversation.Contains(quest._introduction))
        {
            _unlockQuestConversation.Add(quest._introduction);
        }

        // Compute if this changed a quest from inactive to active to celebrate it
        bool shouldCelebrate = false;

        // shouldCelebrate is set for every change to ACTIVE, even when fireQuestEvents is false or
        // the quest is silent.
        if (newStatus == QuestStatus.ACTIVE)
        {
            if (quest._reminder != null && !_unlockQuestConversation.Contains(quest._reminder))
            {
                _unlockQuestConversation.Add(quest._reminder);

                // Automatically consider this conversation as played, since it won't be an interactive conversation
                if (quest._reminder.occurance == ConversationOccurance.QUEST_REMINDER)
                {
                    SaveManager.GetInstance().CurrentSaveGame.SavePlayedConversation(quest._reminder);
                }
            }

            if (fireQuestEvents && !quest.isSilent && !quest._doNotCelebrate)
            {
                GameUtil.EventManager.FireEvent(GameEventType.QUEST_STARTED_CELEBRATION, new QuestGameEventParams(quest));
            }
            shouldCelebrate = true;
        }

        if (newStatus == QuestStatus.VALIDATION && quest._validation != null && !_unlockQuestConversation.Contains(quest._validation))
        {
            _unlockQuestConversation.Add(quest._validation);
        }

        if (newStatus == QuestStatus.SKIP_CONVERSATION && quest._preCompleteMode == QuestPreCompleteMode.SKIP_WITH_CONVERSATION
            && quest._skipConversation != null && !_unlockQuestConversation.Contains(quest._skipConversation))
        {
            _unlockQuestConversation.Add(quest._skipConversation);
        }

        if (newStatus == QuestStatus.COMPLETE)
        {
            if (fireQuestEvents && !quest.isSilent && !quest._doNotCelebrate)
            {
                // A SKIP_SILENTLY quest coming from SKIP had its objective done before it was
                // tracked, so its completion gets no celebration.
                bool alreadyCompleted = oldStatus == QuestStatus.SKIP && quest._preCompleteMode == QuestPreCompleteMode.SKIP_SILENTLY;
                if (!alreadyCompleted)
                {
                    QuestGameEventParams questEventParams = new QuestGameEventParams(quest);
                    GameUtil.EventManager.FireEvent(GameEventType.QUEST_COMPLETED_CELEBRATION, questEventParams);
                }
            }


            if (_liveQuestNodes.Contains(quest))
            {
                _liveQuestNodes.Remove(quest);
            }
        }

        // Cascades run only outside initialization, so restoring saved statuses does not re-apply
        // effects, re-notify achievements or re-evaluate dependents.
        if (!isInitialization)
        {
            // COMPOSITE QUEST
            if (newStatus >= QuestStatus.SKIP_CONVERSATION && quest is CompositeQuest)
            {
                CompositeQuest cQuest = quest as CompositeQuest;
                foreach(BaseQuest subQuest in cQuest.GetSubQuests())
                {
                    if(cQuest._compositeQuestEnd._useCount && cQuest._compositeQuestEnd._disableUnusedSubQuests)
                    {
                        if(GetQuestStatus(subQuest) != QuestStatus.COMPLETE)
                        {
                            ChangeQuestStatus(subQuest, isInitialization, false, QuestStatus.DISABLED, true);
                        }
                    }
                    else
                    {
                        ChangeQuestStatus(subQuest, isInitialization, false, QuestStatus.COMPLETE, true);
                    }
                }
            }


            // The lookup key is this quest plus the exact new status, so a quest that requires
            // COMPLETE is re-evaluated when its prerequisite becomes COMPLETE, not SKIP.
            QuestRequirement requirement = new QuestRequirement(quest, newStatus);
            if (_questDependencies.ContainsKey(requirement))
            {
                foreach (BaseQuest dependentQuest in _questDependencies[requirement])
                {
                    UpdateQuest(dependentQuest, isInitialization, fireQuestEvents);
                }
            }

            // Only effects whose _status equals the new status are applied, so each effect fires
            // on the transition into its status.
            List<ActiveQuestEffect> questEffects = quest.GetQuestEffects();
            foreach (ActiveQuestEffect questEffect in questEffects)
            {
                if (questEffect != null && questEffect._status == newStatus)
                {
                    questEffect.ApplyEffect();
                }
            }

            if (newStatus == QuestStatus.COMPLETE)
            {
                UpdateAchievement(quest, true);
            }

            // Different status updates, makes sure we celebrated this as the time the quest became officially active
            if (shouldCelebrate)
            {
                UpdateQuest(quest, isInitialization, true);
            }
        }
    }

    /// <summary>
    /// Regression is off by default, so a recalculation that gives a lower status than the saved
    /// one leaves the quest where it was.
    /// </summary>
    public void UpdateQuest(BaseQuest quest, bool isInitialization, bool fireQuestEvents, bool allowRegression = false)
    {
        QuestStatus newStatus = CalculateQuestStatus(quest, isInitialization);
        ChangeQuestStatus(quest, isInitialization, fireQuestEvents, newStatus, allowRegression);
    }

    /// <summary>
    /// Clears only live state; _savedQuestStatus, _progressDatas and the indexes built in Awake are
    /// kept.
    /// </summary>
    private void Clean ()
    {
        _questStatus.Clear();
        _liveQuestNodes.Clear();
        _unlockQuestConversation.Clear();
        _cachedSpiritQuestChains.Clear();
    }

    public void InitializeQuests()
    {
        Clean();

        // Drops progress for ids that no longer match a registered node. The keys are copied first
        // because the dictionary is changed inside the loop.
        foreach (int questId in new List<int>(_progressDatas.Keys))
        {
            if (_questNodes.Find(delegate (BaseQuest p) { return (p.id == questId); }) == null)
            {
                _progressDatas.Remove(questId);
            }
        }

        for (int i = 0; i < _questNodes.Count; ++i)
        {
            _questNodes[i].Clean();
        }

        for (int i = 0; i < _questNodes.Count; ++i)
        {
            if (_questNodes[i].isInitiated)
            {
                _questNodes[i].Terminate(false);
                _questNodes[i].QuestProgressChanged -= OnQuestProgressChanged;
            }

            if (_progressDatas.ContainsKey(_questNodes[i].id))
            {
                // A node that throws while loading its blob is logged and keeps whatever state its
                // Clean left.
                try
                {
                    _questNodes[i].LoadProgress(_progressDatas[_questNodes[i].id]);
                }
                catch
                {
                    Debug.LogError("Error in loading progress for quest " + name + ". Could be due to the quest not correcly handling initialization without any progess");
                }
             }
            else
            {
                // Nodes with no stored blob load null, the same reset ChangeQuestStatus uses when
                // a quest falls back to tracking.
                _questNodes[i].LoadProgress(null);
            }
        }

        // First pass: isInitialization restores each saved status without events, cascades or
        // requirement checks.
        for (int i = 0; i < _questNodes.Count; ++i)
        {
            UpdateQuest(_questNodes[i], true, false);
        }

        // The flag is cleared before the live pass so progress callbacks from nodes initiated in
        // it are handled.
        _questsProgressStopped = false;
        for (int i = 0; i < _questNodes.Count; ++i)
        {
            UpdateQuest(_questNodes[i], false, true);
        }

        // Rebuilds a chain for every spirit with quests, refilling the cache that Clean emptied.
        foreach(int spiritKey in _spiritQuests.Keys)
        {
            GetOrCreateSpiritQuestChain((SpiritType)spiritKey);
        }       

        SaveManager.GetInstance().CurrentSaveGame.QuestsCompleted = _trackQuestProgressData.GetNumberCompletedQuests();
    }

    /// <summary>
    /// Registers one quest at runtime the way Awake does, with duplicate checks on the node list,
    /// spirit list and id map. It then reloads the quest's progress and forces it to ACTIVE.
    /// </summary>
    public void InitializeQuest(QuestGraph graph, BaseQuest quest, bool allowRegression = false)
    {
        if (!_questNodes.Contains(quest))
        {
            _questNodes.Add(quest);
        }
        
        if (graph._spiritType != SpiritType.INVALID && graph._spiritType != SpiritType.NONE)
        {
            int spirit = (int)graph._spiritType;
            if (!_spiritQuests.ContainsKey(spirit))
            {
                _spiritQuests.Add(spirit, new List<BaseQuest>());
            }

            if(!_spiritQuests[spirit].Contains(quest))
                {
                _spiritQuests[spirit].Add(quest);
            }
        }

        foreach (QuestRequirement requirement in quest.GetDependencies())
        {
            if (!_questDependencies.ContainsKey(requirement))
            {
                _questDependencies.Add(requirement, new List<BaseQuest>());
            }

            _questDependencies[requirement].Add(quest);
        }

        if (quest is CompositeQuest)
        {
            CompositeQuest cQuest = quest as CompositeQuest;
            foreach (BaseQuest subQuest in cQuest.GetSubQuests())
            {
                subQuest.parentQuest = cQuest;
            }
        }
        if (!_questIdMap.ContainsKey(quest.id))
        {
            _questIdMap.Add(quest.id, quest);
        }

        if (_questNodes.Find(delegate (BaseQuest p) { return (p.id == quest.id); }) == null)
        {
            _progressDatas.Remove(quest.id);
        }

        quest.Clean();

        if (quest.isInitiated)
        {
            quest.Terminate(false);
            quest.QuestProgressChanged -= OnQuestProgressChanged;
        }

        if (_progressDatas.ContainsKey(quest.id))
        {
            try
            {
                quest.LoadProgress(_progressDatas[quest.id]);
            }
            catch
            {
                Debug.LogError("Error in loading progress for quest " + name + ". Could be due to the quest not correcly handling initialization without any progess");
            }
        }
        else
        {
            quest.LoadProgress(null);
        }
        
        // With isInitialization true the forced status causes no cascades, and the follow-up
        // recalculation just returns the saved status. The celebration event can still fire
        // because fireQuestEvents is true.
        ForceChangeQuestStatus(quest, true, true, QuestStatus.ACTIVE, allowRegression);
        GetOrCreateSpiritQuestChain(graph._spiritType, true);
    }

    /// <summary>
    /// Reverses InitializeQuest's registration: spirit list, dependency entries, id map, progress
    /// and node list. It then cleans and terminates the node and rebuilds the spirit's chain.
    /// </summary>
    public void RemoveQuest(QuestGraph graph, BaseQuest quest)
    {
        if (graph._spiritType != SpiritType.INVALID && graph._spiritType != SpiritType.NONE)
        {
            int spirit = (int)graph._spiritType;
            if (_spiritQuests[spirit].Contains(quest))
            {
                _spiritQuests[spirit].Remove(quest);
            }
        }

        foreach (QuestRequirement requirement in quest.GetDependencies())
        {
            if (_questDependencies.ContainsKey(requirement))
            {
                _questDependencies[requirement].Remove(quest);
            }
        }

        if (_questIdMap.ContainsKey(quest.id))
        {
            _questIdMap.Remove(quest.id);
        }

        // Find's result converts to bool through Unity's object check, so the progress is dropped
        // when a node with this id is still registered.
        if (_questNodes.Find(delegate (BaseQuest p) { return (p.id == quest.id); }))
        {
            _progressDatas.Remove(quest.id);
        }

        if (_questNodes.Contains(quest))
        {
            _questNodes.Remove(quest);
        }

        quest.Clean();
        quest.Terminate(false);
        GetOrCreateSpiritQuestChain(graph._spiritType, true);
    }

    /// <summary>
    /// Orders a spirit's quests so that a quest's COMPLETE dependents follow it, nests composite
    /// sub-quests under their parent, and caches the result per spirit; forceNewQuestChain discards
    /// the cached copy.
    /// </summary>
    public List<SpiritQuestChainNode> GetOrCreateSpiritQuestChain(SpiritType spirit, bool forceNewQuestChain = false)
    {
        if (_cachedSpiritQuestChains.ContainsKey((int)spirit) && !forceNewQuestChain)
        {
            return _cachedSpiritQuestChains[(int)spirit];
        }

        if (forceNewQuestChain)
        {
            _cachedSpiritQuestChains.Remove((int)spirit);
        }

        List<SpiritQuestChainNode> result = new List<SpiritQuestChainNode>();
        // Copied because visited quests are removed from this list, and GetSpiritQuests returns
        // the stored list itself.
        List<BaseQuest> spiritQuests = new List<BaseQuest>(GetSpiritQuests(spirit));
        Stack<BaseQuest> queueToVisit = new Stack<BaseQuest>();
        while (spiritQuests.Count > 0)
        {
            //I have a queue of quests I decided to visit (because I have visited one of their dependencies in the spirit list)
            //Now I need to visit the first one that has its dependencies already visited
            BaseQuest quest = null;
            // Dependents pushed after a visit are taken first, the most recently pushed one first.
            // Otherwise the search takes the first remaining quest whose requirements name no
            // quest still remaining.
            if (queueToVisit.Count > 0)
            {
                quest = queueToVisit.Pop();
            }
            else
            {
                //    Find the first quest I have not visited with dependencies that have been visited
                quest = spiritQuests.Find(delegate (BaseQuest p) { return p.GetRequirements().Find(delegate (QuestRequirement req) { return spiritQuests.Contains(req.quest); }).quest == null; });
            }

            // Null when every remaining quest still requires another remaining one, as in a cycle;
            // those quests are left out of the result.
            if (quest == null)
            {
                break; // we are done
            }

            //Create node for the quest I am visiting
            if (!quest.isSilent)
            {
                SpiritQuestChainNode node = new SpiritQuestChainNode(quest);

                // Recursively determine the sub quests of composite quests to form a nested structure
                CompositeQuest compositeQuest = quest as CompositeQuest;
                if (compositeQuest)
                {
                    ExpandCompositeQuest(node, compositeQuest, ref spiritQuests);
                }

                result.Add(node);
            }
            
            //Remove quest from remaining quests
            spiritQuests.Remove(quest);

            //Try to find any quests in the list that have this quest as their dependency, and add them to the queue to visit (after we are done with all quests that don't depend on this quest)
            QuestRequirement requirement = new QuestRequirement(quest, QuestStatus.COMPLETE);
            // Only COMPLETE requirements link quests here. Silent quests get no node but still
            // push their dependents.
            if (_questDependencies.ContainsKey(requirement))
            {
                foreach (BaseQuest dependentQuest in _questDependencies[requirement])
                {
                    if (spiritQuests.Contains(dependentQuest) && !queueToVisit.Contains(dependentQuest))
                    {
                        queueToVisit.Push(dependentQuest);
                    }
                }
            }
        }

        // The key is absent at this point: it was either never cached or removed by the forced
        // path above.
        _cachedSpiritQuestChains.Add((int)spirit, result);

        return result;
    }

    /// <summary>
    /// Sub-quests are removed from the remaining list so they appear only nested. A silent
    /// sub-quest is still expanded, but its node and any children are not attached.
    /// </summary>
    private void ExpandCompositeQuest(SpiritQuestChainNode node, CompositeQuest compositeQuest, ref List<BaseQuest> spiritQuests)
    {
        foreach (BaseQuest subQuest in compositeQuest.GetSubQuests())
        {
            SpiritQuestChainNode subNode = new SpiritQuestChainNode(subQuest);
            if (subQuest is CompositeQuest)
            {
                ExpandCompositeQuest(subNode, subQuest as CompositeQuest, ref spiritQuests);
            }

            if (!subQuest.isSilent)
            {
                node.subQuests.Add(subNode);
            }

            spiritQuests.Remove(subQuest);
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes to it change the index; an unknown spirit gets a
    /// new empty list.
    /// </summary>
    public List<BaseQuest> GetSpiritQuests(SpiritType spiritType)
    {
        if (!_spiritQuests.ContainsKey((int)spiritType))
        {
            return new List<BaseQuest>();
        }
        return _spiritQuests[(int)spiritType];
    }

    public BaseQuest GetQuestById (int id)
    {
        if (_questIdMap.ContainsKey(id))
        {
            return _questIdMap[id];
        }
        return null;
    }

    /// <summary>
    /// Flag-gated graph sets; Awake uses the first one whose flag is set in place of _questGraphs.
    /// </summary>
    public List<ConditionalQuestGraphs> _questGraphsOverride = new List<ConditionalQuestGraphs>();
    public List<QuestGraph> _questGraphs = new List<QuestGraph>();
    /// <summary>
    /// Invoked from ChangeQuestStatus with the quest and its new status on every change that passes
    /// the no-change check.
    /// </summary>
    public ActionDelegate<Action<BaseQuest, QuestStatus>> QuestStatusChanged = new ActionDelegate<Action<BaseQuest, QuestStatus>>();
    /// <summary>
    /// Invoked on each progress callback that arrives while progress is not stopped.
    /// </summary>
    public ActionDelegate<Action<BaseQuest>> QuestProgressChanged = new ActionDelegate<Action<BaseQuest>>();

    /// <summary>
    /// Every registered node in registration order; InitializeQuests walks this list.
    /// </summary>
    private List<BaseQuest> _questNodes = new List<BaseQuest>();
    /// <summary>
    /// Quest id to node; on duplicate ids the first node registered is kept.
    /// </summary>
    private Dictionary<int, BaseQuest> _questIdMap = new Dictionary<int, BaseQuest>();
    /// <summary>
    /// Spirit value cast to int, mapped to the quests of the graphs for that spirit.
    /// </summary>
    private Dictionary<int, List<BaseQuest>> _spiritQuests = new Dictionary<int, List<BaseQuest>>();
    /// <summary>
    /// Live status per node, emptied by Clean and refilled by TryUpdateQuestStatus.
    /// </summary>
    private Dictionary<BaseQuest, QuestStatus> _questStatus = new Dictionary<BaseQuest, QuestStatus>();
    /// <summary>
    /// Quest id to the blob from SaveProgress; persisted through Serialize and Deserialize.
    /// </summary>
    private Dictionary<int, byte[]> _progressDatas = new Dictionary<int, byte[]>();
    /// <summary>
    /// Quest id to the last applied status. It is saved under its own key, kept through Clean, and
    /// restored by initialization.
    /// </summary>
    private Dictionary<int, QuestStatus> _savedQuestStatus = new Dictionary<int, QuestStatus>();
    /// <summary>
    /// Prerequisite quest and status, mapped to the quests that require that pair.
    /// </summary>
    private Dictionary<QuestRequirement, List<BaseQuest>> _questDependencies = new Dictionary<QuestRequirement, List<BaseQuest>>();
    private HashSet<BaseQuest> _liveQuestNodes = new HashSet<BaseQuest>();
    /// <summary>
    /// Conversations that quests currently allow to play; CanPlayValidationConversation checks this
    /// set.
    /// </summary>
    private HashSet<Conversation> _unlockQuestConversation = new HashSet<Conversation>();
    private Dictionary<int, List<SpiritQuestChainNode>> _cachedSpiritQuestChains = new Dictionary<int, List<SpiritQuestChainNode>>();
    /// <summary>
    /// True from the start of a save load until InitializeQuests reaches its live pass; while true,
    /// progress callbacks are dropped.
    /// </summary>
    private bool _questsProgressStopped = false;
    /// <summary>
    /// Supplies the completed and total quest counts used for QuestsCompleted and the completion
    /// percentage.
    /// </summary>
    public TrackQuestProgressData _trackQuestProgressData;
}
#pragma warning restore CS0612
