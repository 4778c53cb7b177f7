/*
 * Activates one list of objects and deactivates another depending on whether any condition in the
 * set passes. On its first enable it switches off each change trigger that no condition needs,
 * then subscribes to the remaining sources: flags, inventories, boat, spirit status, quests and
 * spirit moods. Each notification re-evaluates all conditions. Time-range conditions are checked
 * through ManagedUpdate, which runs while this object is registered with the update manager
 * between OnEnable and OnDisable. OnDisable removes the subscriptions under the same switches.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConditionEnable : ObjectEnabler, IFlagListener, IStatusFlagListener
{
    /// <summary>
    /// Conditions are combined with OR: the result passes when any one evaluates true, and an empty
    /// list always fails.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("_conditions")]
    public List<EventCondition> _conditionSet = new List<EventCondition>();
    public bool _doCheckOnAwake = true;
    public bool _doCheckOnEachEnable = true;
    public bool _doCheckOnEachFlagChange = true;
    public bool _doCheckOnEachInventoryChanges = true;
    public bool _doCheckOnEachBoatChange = true;
    public bool _doCheckOnSpiritStatusChange = true;
    public bool _doCheckOnQuestChange = true;
    public bool _doCheckOnSpiritMoodChange = true;
    public bool _onlyCheckTemporaryFlags;

    /// <summary>
    /// Set once the first OnEnable has pruned the trigger switches. Until then OnDisable has
    /// nothing to unsubscribe and skips that step.
    /// </summary>
    private bool _isInitialized;
    private TimeRange _timeCheck;

    /// <summary>
    /// Spirits whose mood events this object is subscribed to. It gives each spirit a single
    /// subscription and lets OnDisable remove exactly those.
    /// </summary>
    private HashSet<SpiritType> _interestingSpirits;

    // Implement interface FlagListener
    public List<GameObject> enableObjects
    {
        get { return _enableObjects; }
    }

    public List<GameObject> disableObjects
    {
        get { return _disableObjects; }
    }

    public UnityEngine.Object objectEnabler
    {
        get { return this; }
    }

    private void Awake()
    {
        // When per-enable checks are on, OnEnable runs right after Awake and does the check, so
        // Awake checks only when they are off, which avoids a double evaluation.
        if (!_doCheckOnEachEnable && _doCheckOnAwake)
        {
            CheckConditions();
        }
    }

    void OnEnable()
    {
        GameUtil.UpdateManager.RegisterConditionEnable(this);

        // Pruning happens once. A switch stays on only if some condition uses that kind of check,
        // so an object with no flag conditions never listens to flag changes. The switches are
        // rewritten in place, so conditions added after the first enable do not turn their
        // triggers back on.
        if (!_isInitialized)
        {
            if (_doCheckOnEachFlagChange && !ShouldCheckFlags())
            {
                _doCheckOnEachFlagChange = false;
            }
            if (_doCheckOnEachInventoryChanges && !ShouldCheckResourcesChange())
            {
                _doCheckOnEachInventoryChanges = false;
            }
            if (_doCheckOnEachBoatChange && !ShouldCheckBoatChange())
            {
                _doCheckOnEachBoatChange = false;
            }
            if (_doCheckOnSpiritStatusChange && !ShouldCheckSpiritStatusChange())
            {
                _doCheckOnSpiritStatusChange = false;
            }
            if (_doCheckOnQuestChange && !ShouldCheckQuestChange())
            {
                _doCheckOnQuestChange = false;
            }
            if (_doCheckOnSpiritMoodChange && !ShouldCheckSpiritMoodChange())
            {
                _doCheckOnSpiritMoodChange = false;
            }
            if (_doCheckOnSpiritMoodChange)
            {
                // The set is allocated only when mood checks survive pruning, and every later use
                // sits under the same switch.
                _interestingSpirits = new HashSet<SpiritType>();
            }
            _isInitialized = true;
        }
        if (_doCheckOnEachFlagChange)
        {
            GameFlagManager.GetInstance().AddFlagListener(this);
        }
        if (_doCheckOnEachInventoryChanges)
        {
            foreach (EventCondition cond in _conditionSet)
            {
                Inventory inventory = GameUtil.GetInventoryBySpiritType(cond._inventoryTarget);
                // Several conditions can target the same inventory; the Contains test keeps the
                // handler from being added twice. A missing inventory is skipped.
                if (inventory && !inventory.InventoryChanged.Contains(InventoryChanged))
                {
                    inventory.InventoryChanged += InventoryChanged;
                }
            }
        }
        if (_doCheckOnEachBoatChange)
        {
            GameUtil.BoatManager.BoatChanged += BoatChanged;
        }
        if (_doCheckOnSpiritStatusChange)
        {
            SpiritsStateManager.GetInstance().AddFlagListener(this);
        }
        if (_doCheckOnQuestChange)
        {
            GameUtil.QuestManager.QuestStatusChanged += OnQuestStatusChanged;
        }
        if (_doCheckOnSpiritMoodChange)
        {
            // Rebuilt on every enable, because OnDisable unsubscribed from the previous set.
            _interestingSpirits.Clear();
            foreach (EventCondition condition in _conditionSet)
            {
                if (condition._checkSpiritMood || condition._checkMoodBuffs)
                {
                    // Spirits from mood-buff conditions are merged into the set returned here.
                    // Each spirit not yet tracked is then subscribed once.
                    HashSet<SpiritType> spirits = condition.GetInterestedSpiritsForSpiritMoods();
                    foreach (SpiritMoodBuffCondition buffCondition in condition._spiritMoodBuffsConditions)
                    {
                        spirits.Add(buffCondition.spirit);
                    }
                    foreach (SpiritType spirit in spirits)
                    {
                        if (!_interestingSpirits.Contains(spirit))
                        {
                            _interestingSpirits.Add(spirit);
                            SpiritsStateManager.GetInstance().GetSpiritState(spirit).SpiritMoodChanged +=
                                OnSpiritMoodChanged;
                        }
                    }
                }
            }
        }
        // Runs after all subscriptions so the objects reflect the current state from the start.
        if (_doCheckOnEachEnable)
        {
            CheckConditions();
        }
    }

    /// <summary>
    /// Each Should helper reports whether any condition uses one kind of check. OnEnable uses them
    /// to switch off the triggers nothing needs.
    /// </summary>
    bool ShouldCheckFlags()
    {
        return _conditionSet.Find(p => p._checkFlags) != null;
    }

    bool ShouldCheckResourcesChange()
    {
        return _conditionSet.Find(p => p._checkResources) != null;
    }

    bool ShouldCheckBoatChange()
    {
        return _conditionSet.Find(p => p._checkBuildingOccupation || p._checkBuildingPresence) != null;
    }

    bool ShouldCheckSpiritStatusChange()
    {
        return _conditionSet.Find(p => p._checkSpiritStatus) != null;
    }

    bool ShouldCheckQuestChange()
    {
        return _conditionSet.Find(p => p._checkQuestStatus) != null;
    }

    bool ShouldCheckSpiritMoodChange()
    {
        return _conditionSet.Find(p => p._checkSpiritMood || p._checkMoodBuffs) != null;
    }

    void OnDisable()
    {
        GameUtil.UpdateManager.UnregisterConditionEnable(this);

        if (_isInitialized)
        {
            if (_doCheckOnEachFlagChange)
            {
                GameFlagManager.GetInstance().RemoveFlagListener(this);
            }
            if (_doCheckOnEachInventoryChanges)
            {
                foreach (EventCondition cond in _conditionSet)
                {
                    Inventory inventory = GameUtil.GetInventoryBySpiritType(cond._inventoryTarget);
                    if (inventory && inventory.InventoryChanged.Contains(InventoryChanged))
                    {
                        inventory.InventoryChanged -= InventoryChanged;
                    }
                }
            }
            if (_doCheckOnEachBoatChange)
            {
                GameUtil.BoatManager.BoatChanged -= BoatChanged;
            }
            if (_doCheckOnSpiritStatusChange)
            {
                SpiritsStateManager.GetInstance().RemoveFlagListener(this);
            }
            // The quest manager is tested first, so a Unity reference that tests false, such as a
            // destroyed object, is not touched.
            if (_doCheckOnQuestChange && GameUtil.QuestManager)
            {
                GameUtil.QuestManager.QuestStatusChanged -= OnQuestStatusChanged;
            }
            if (_doCheckOnSpiritMoodChange)
            {
                foreach (SpiritType spirit in _interestingSpirits)
                {
                    SpiritsStateManager.GetInstance().GetSpiritState(spirit).SpiritMoodChanged -=
                        OnSpiritMoodChanged;
                }
            }
        }
    }

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        // RESET_FLAGS always forces a check. Any other flag triggers one only if some condition
        // lists that flag.
        if (flag == GameFlag.RESET_FLAGS ||
            _conditionSet.Exists((p) => p._flags.Exists((p2) => p2.flag == flag)))
        {
            CheckConditions();
        }
    }

    void InventoryChanged()
    {
        CheckConditions();
    }

    void BoatChanged()
    {
        CheckConditions();
    }

    void OnQuestStatusChanged(BaseQuest quest, QuestStatus status)
    {
        // Only quests that appear in some quest-status condition cause a re-check.
        if (_conditionSet.Exists((p) => p._questStatusConditions.Exists((p2) => p2.quest == quest)))
        {
            CheckConditions();
        }
    }

    void OnSpiritMoodChanged(float mood, MoodBuffStateChange change)
    {
        CheckConditions();
    }

    public bool IsTemporary()
    {
        return _onlyCheckTemporaryFlags;
    }

    /// <summary>
    /// For each time condition whose range has just elapsed, runs a full check; two such conditions
    /// elapsing together cause two checks.
    /// </summary>
    public void ManagedUpdate()
    {
        for (int i = 0; i < _conditionSet.Count; i++)
        {
            if (_conditionSet[i]._checkTime && GameUtil.DayScheduleManager.HasTimeRangeJustElapsed(_conditionSet[i]._timeRange))
            {
                CheckConditions();
            }
        }
    }

    bool Evaluate()
    {
        bool passed = false;
        // A short-circuit OR in loop form: the increment evaluates condition i and then advances,
        // and the test stops once one passes. E.g. with conditions false, true, false it evaluates
        // 0, then 1, then stops and returns true without evaluating 2.
        for (int i = 0; i < _conditionSet.Count && !passed; passed = _conditionSet[i].Evaluate(), ++i)
        {
            ;
        }
        return passed;
    }

    void CheckConditions()
    {
        bool passed = Evaluate();

        // Null entries are skipped so destroyed or unassigned references do not throw.
        foreach (GameObject obj in _enableObjects)
        {
            if (obj != null)
            {
                obj.SetActive(passed);
            }
        }

        foreach (GameObject obj in _disableObjects)
        {
            if (obj != null)
            {
                obj.SetActive(!passed);
            }
        }
    }

    public void StatusFlagChanged(SpiritType type, StatusFlag flag, bool hasFlag)
    {
        // Only a condition on that same spirit that lists the changed status flag causes a
        // re-check.
        if (_conditionSet.Exists((p) => p._statusConditions.Exists((p2) => p2.type == type && p2.flags.Contains(flag))))
        {
            CheckConditions();
        }
    }
}
