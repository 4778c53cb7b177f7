/*
 * Runs the daily quest board: it lists active quests, closes on back input, and completes the
 * selected quest on confirm or a mouse click. GetQuestInfos turns the manager's sorted active
 * quests into DailyQuestInfo entries for the selector. OnShown fills the selector, and the list is
 * rebuilt after each completion. Focus passes to the selector and the prompt controller together,
 * and the back and confirm prompts are configured before they take focus.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DailyQuestDisplay : UIFocusPiece
{
    public string _actionSound = "Action";
    public string _closeSound = "Close";
    public string _invalidActionSound = "Invalid_Action";
    [AssertType(typeof(ObjectSelectorPiece<DailyQuestInfo>))]
    public SelectorPiece _dailyQuestSelector;
    public BaseRaycaster _mouseRaycaster;
    public Controls _controls;
    public InputPromptControllerPiece _promptController;

    ObjectSelectorPiece<DailyQuestInfo> _castedSelector;

    /// <summary>
    /// The display initialises itself and then starts hidden and unfocused, so it appears only when
    /// something shows and focuses it.
    /// </summary>
    private void Awake()
    {

        EnsureInitialized();
        Hide();
        UnFocus();
    }

    protected override void Init()
    {
        base.Init();
        _castedSelector = _dailyQuestSelector as ObjectSelectorPiece<DailyQuestInfo>;
        _castedSelector.EnsureInitialized();
        _promptController.Focus(activeController);
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        //Exit quest board
        if (_controls.back.GetInputPositive(activeController, true) || LevelTransitioner.GetInstance().CurrentLevel == null || LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu"))
        {
            AudioManager.PlaySound("UI", _closeSound);
            Hide();
            return;
        }

        bool mouseClicked = false;

        //Complete quest
        if (Input.GetMouseButtonDown(0))
        {
            // A left click counts as confirm only when the raycaster finds a quest piece under the
            // pointer. A click anywhere else on the board does nothing.
            mouseClicked = activeController.GetMousedOverComponent<SelectableDailyQuestPiece>(_mouseRaycaster) != null;
        }

        if (_controls.confirm.GetInputPositive(activeController, true) || mouseClicked)
        {
            if (_castedSelector.selectedObject != null)
            {
                // The quest is found again by its object name. A name with no matching quest does
                // nothing, with no sound.
                DailyQuest quest = GameUtil.DataManager.GetDailyQuest(_castedSelector.selectedObject.gameObjectName);
                if (quest != null)
                {
                    if (GameUtil.DailyQuestManager.CanQuestBeCompleted(quest))
                    {
                        AudioManager.PlaySound("UI", _actionSound);
                        GameUtil.DailyQuestManager.CompleteQuest(GameUtil.DataManager.GetDailyQuest(_castedSelector.selectedObject.gameObjectName));
                        // After completion the list is rebuilt from the manager, so the selector
                        // shows the updated active quests.
                        _castedSelector.Set(GetQuestInfos());
                    }
                    else
                    {
                        // Quests that cannot be completed yet only play the invalid sound. Nothing
                        // changes.
                        AudioManager.PlaySound("UI", _invalidActionSound);
                    }
                }
            }
        }
    }

    public List<DailyQuestInfo> GetQuestInfos()
    {

        List<DailyQuestInfo> questInfos = new List<DailyQuestInfo>();
        foreach (DailyQuest quest in GameUtil.DailyQuestManager.GetSortedActiveQuests())
        {
            // The item and reward lists are passed on as they are, so each entry shares the
            // quest's own lists rather than copies of them.
            questInfos.Add(new DailyQuestInfo(quest.name, (string)quest._displayName, quest._itemsToCollect, quest._questItemRewards, quest._questGlimsReward));
        }
        return questInfos;

    }

    protected override void OnShown()
    {
        _castedSelector.Set(GetQuestInfos());
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        if (_promptController != null) _promptController.ResetSettings();

    }

    protected override void OnFocused()
    {
        // Both prompts are configured before the controller takes focus, so they are visible with
        // their localized text as soon as the board is focused.
        InputPromptControllerPiece.InputPromptSetting backSetting = new InputPromptControllerPiece.InputPromptSetting();
        backSetting.visible = true;
        backSetting.promptText = (string)_controls.backPrompt;
        _promptController.SetSettings(_controls.back.inputType, backSetting);

        InputPromptControllerPiece.InputPromptSetting confirmSetting = new InputPromptControllerPiece.InputPromptSetting();
        confirmSetting.visible = true;
        confirmSetting.promptText = (string)_controls.confirmPrompt;
        _promptController.SetSettings(_controls.confirm.inputType, confirmSetting);

        base.OnFocused();
        _castedSelector.Focus(activeController);
        _promptController.Focus(activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        _castedSelector.UnFocus();
        _promptController.UnFocus();
    }

    /// <summary>
    /// Everything a quest row needs to draw itself. gameObjectName is the key used to find the
    /// quest again on completion.
    /// </summary>
    [System.Serializable]
    public class DailyQuestInfo
    {
        public string gameObjectName;
        public string displayName;


        public List<ItemStack> itemsToCollect;
        public List<ItemStack> rewards;
        public int glimReward;

        public DailyQuestInfo(string gameObjectName, string displayName, List<ItemStack> itemsToCollect, List<ItemStack> rewards, int glimReward)
        {
            this.gameObjectName = gameObjectName;
            this.displayName = displayName;
            this.itemsToCollect = itemsToCollect;
            this.rewards = rewards;
            this.glimReward = glimReward;
        }
    }

    [System.Serializable]
    public class Controls
    {
        public ConfigurableInput confirm;
        public LocalizedString confirmPrompt;
        public ConfigurableInput back;
        public LocalizedString backPrompt;
    }
}
