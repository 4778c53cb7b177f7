/*
 * A menu action that checks save state against a list of rules and repairs mismatches. Each rule
 * applies once its quest is complete or its conversation has been played. It then expects a game
 * flag to be present, a spirit status to be present, or a spirit status to be absent.
 * HasErrorOccured and Repair walk the same checks, one reporting and one fixing. The button is
 * enabled only while a mismatch exists. Activation disables UI input, repairs, saves, waits for
 * the save, then re-enables input, and if nothing is still wrong, moves selection away and
 * disables the button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class XboxRepairTool : BaseMenuAction
{
    /// <summary>
    /// One repair rule. A NONE value skips that part of the rule, and both the restore and the
    /// remove checks also need affectedSpirit to be set. note is not read by this code.
    /// </summary>
    [System.Serializable]
    public class RepairDefine
    {
        public string note;
        public BaseQuest questCompleteCheck;
        public Conversation conversationOccuredCheck;
        public GameFlag flagRestore;
        public SpiritType affectedSpirit;
        public StatusFlag statusFlagRestore;
        public StatusFlag statusFlagRemove;
    }

    public List<RepairDefine> _repairs = new List<RepairDefine>();
    public GameObject _selectOnActivation;

    /// <summary>
    /// This is non-null while a repair-and-save is running, so Activate cannot start a second one.
    /// </summary>
    Coroutine _repairCoroutine;

    protected override void Start()
    {
        base.Start();
        if (_button)
        {
            _button.SetEnabled(HasErrorOccured());
        }
    }

    public void OnEnable()
    {
        if (_button)
        {
            _button.SetEnabled(HasErrorOccured());
        }
    }

    public override void Activate()
    {
        base.Activate();
        if (_repairCoroutine == null)
        {
            _repairCoroutine = StartCoroutine(RepairAndSave());
        }
    }

    IEnumerator RepairAndSave()
    {
        GameUtil.Input.Disable(0, CategoryType.UI);
        Repair();
        // Saving right after the repair persists the restored flags. The loop below then polls
        // IsSavingGame once per frame until the save completes.
        SaveManager.GetInstance().SaveGame(-1, false, true);

        while (SaveManager.GetInstance().IsSavingGame)
        {
            yield return null;
        }
        // UI input for player 0 stays disabled from before the repair until the save has finished.
        GameUtil.Input.Enable(0, CategoryType.UI);

        // The rules are re-checked after the save. If a mismatch remains, the button is left
        // usable for another attempt.
        if (!HasErrorOccured())
        {
            if (EventSystem.current && _selectOnActivation)
            {
                EventSystem.current.SetSelectedGameObject(_selectOnActivation);
            }
            if (_button)
            {
                _button.interactable = false;
                _button.SetEnabled(HasErrorOccured());
            }
        }

        _repairCoroutine = null;
    }

    public bool HasErrorOccured()
    {
        foreach (RepairDefine def in _repairs)
        {
            // && binds tighter than ||, so a rule triggers when its quest is complete, or when its
            // conversation has been played.
            if (def.questCompleteCheck != null && GameUtil.QuestManager.GetQuestStatus(def.questCompleteCheck) == QuestStatus.COMPLETE ||
                def.conversationOccuredCheck != null && SaveManager.GetInstance().CurrentSaveGame.HasPlayedConversation(def.conversationOccuredCheck))
            {
                // The method returns true at the first mismatch found in any rule, so later rules
                // are not examined.
                if (def.flagRestore != GameFlag.NONE && GameFlagManager.GetInstance().HasFlag(def.flagRestore) == false)
                {
                    return true;
                }
                if (def.affectedSpirit != SpiritType.NONE && def.statusFlagRestore != StatusFlag.NONE && SpiritsStateManager.GetInstance().HasFlag(def.affectedSpirit, def.statusFlagRestore) == false)
                {
                    // A missing WELCOMED or ON_BOARD status is not an error when the spirit is
                    // already RELEASED. The continue also skips this rule's remove check.
                    if ((def.statusFlagRestore == StatusFlag.WELCOMED || def.statusFlagRestore == StatusFlag.ON_BOARD) && SpiritsStateManager.GetInstance().HasFlag(def.affectedSpirit, StatusFlag.RELEASED))
                    {
                        continue;
                    }
                    return true;
                }
                if (def.affectedSpirit != SpiritType.NONE && def.statusFlagRemove != StatusFlag.NONE && SpiritsStateManager.GetInstance().HasFlag(def.affectedSpirit, def.statusFlagRemove))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void Repair()
    {
        foreach (RepairDefine def in _repairs)
        {
            // This trigger is the same as in HasErrorOccured, so Repair fixes exactly the
            // mismatches that method reports.
            if (def.questCompleteCheck != null && GameUtil.QuestManager.GetQuestStatus(def.questCompleteCheck) == QuestStatus.COMPLETE ||
                def.conversationOccuredCheck != null && SaveManager.GetInstance().CurrentSaveGame.HasPlayedConversation(def.conversationOccuredCheck))
            {
                if (def.flagRestore != GameFlag.NONE && GameFlagManager.GetInstance().HasFlag(def.flagRestore) == false)
                {
                    GameFlagManager.GetInstance().AddFlag(def.flagRestore, false);
                    Debug.Log("Repaired flag: " + def.flagRestore);
                }
                if (def.affectedSpirit != SpiritType.NONE && def.statusFlagRestore != StatusFlag.NONE && SpiritsStateManager.GetInstance().HasFlag(def.affectedSpirit, def.statusFlagRestore) == false)
                {
                    if ((def.statusFlagRestore == StatusFlag.WELCOMED || def.statusFlagRestore == StatusFlag.ON_BOARD) && SpiritsStateManager.GetInstance().HasFlag(def.affectedSpirit, StatusFlag.RELEASED))
                    {
                        // This mirrors HasErrorOccured: a released spirit keeps its missing
                        // status, and this rule's remove step is skipped.
                        continue;
                    }
                    SpiritsStateManager.GetInstance().AddFlag(def.affectedSpirit, def.statusFlagRestore);
                    Debug.Log("Repaired status: " + def.affectedSpirit + " " + def.statusFlagRestore);
                }
                // A single rule can restore a game flag, and also either restore or remove a
                // spirit status, in the same pass.
                if (def.affectedSpirit != SpiritType.NONE && def.statusFlagRemove != StatusFlag.NONE && SpiritsStateManager.GetInstance().HasFlag(def.affectedSpirit, def.statusFlagRemove))
                {
                    SpiritsStateManager.GetInstance().RemoveFlag(def.affectedSpirit, def.statusFlagRemove);
                    Debug.Log("Removed status: " + def.affectedSpirit + " " + def.statusFlagRemove);
                }
            }
        }
    }
}
