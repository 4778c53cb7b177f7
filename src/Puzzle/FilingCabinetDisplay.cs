/*
 * Filing cabinet screen listing the spirits returned for the welcomed status flag, each with the
 * info lines whose conditions currently hold. Showing the screen rebuilds the list into the
 * selector. Gaining focus sets the back and confirm prompts and passes the active controller to
 * the selector and the prompt bar. While focused, the screen closes on the back input or when the
 * current level is the start menu.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class FilingCabinetDisplay : UIFocusPiece
{
    /// <summary>
    /// The inspector field has a loose type; the attribute names the object selector type that Init
    /// casts it to.
    /// </summary>
    [AssertType(typeof(ObjectSelectorPiece<FilingCabinetDisplayInfo>))]
    public SelectorPiece _selector;
    public BaseRaycaster _mouseRaycaster;
    public Controls _controls;

    public string _actionSound = "Action";
    public string _closeSound = "Close";
    public string _invalidActionSound = "Invalid_Action";
    public InputPromptControllerPiece _promptController;

    private ObjectSelectorPiece<FilingCabinetDisplayInfo> _castedSelector;

    /// <summary>
    /// Initializes, then starts hidden and unfocused until an interaction shows it.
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
        _castedSelector = _selector as ObjectSelectorPiece<FilingCabinetDisplayInfo>;
        _castedSelector.EnsureInitialized();
        _promptController.Focus(activeController);
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        // Input is ignored until 0.17 + 0.2 = 0.37 seconds of real time after opening. Real time
        // keeps the delay running even when game time is scaled.
        if (UnityEngine.Time.realtimeSinceStartup < realTimeOpened + 0.17f + 0.2f)
        {
            return;
        }

        if (_controls.back.GetInputPositive(activeController) || (LevelTransitioner.GetInstance().CurrentLevel != null && LevelTransitioner.GetInstance().CurrentLevel.IsLevel("StartMenu")))
        {
            AudioManager.PlaySound("UI", this._closeSound);
            Hide();
            return;
        }
        bool clickHappened = false;
        // A click counts only when the pointer is over a filing cabinet slot hit by this display's
        // raycaster.
        if (Input.GetMouseButtonDown(0))
        {
            clickHappened = activeController.GetMousedOverComponent<SelectableFilingCabinetPiece>(_mouseRaycaster) != null;
        }
        if (visible && (_controls.confirm.GetInputPositive(activeController) || clickHappened))
        {
            var selectedObject = _castedSelector.selectedObject;
        }
    }

    /// <summary>
    /// The list is rebuilt on every show, so newly welcomed spirits and newly true conditions
    /// appear.
    /// </summary>
    protected override void OnShown()
    {
        _castedSelector.Set(GetSpiritInfo());
    }

    /// <summary>
    /// For each spirit, keeps the conditional info strings whose condition is true now, in the
    /// spirit data's order, and pairs them with the portrait and name. A spirit with no true
    /// conditions still gets an entry, which then shows the no-info label.
    /// </summary>
    public List<FilingCabinetDisplayInfo> GetSpiritInfo()
    {
        List<FilingCabinetDisplayInfo> spiritInfo = new List<FilingCabinetDisplayInfo>();
        List<SpiritType> spirits = SpiritsStateManager.GetInstance().GetSpiritsWithFlagState(StatusFlag.WELCOMED, false, true);

        foreach (SpiritType spirit in spirits)
        {
            SpiritData spiritData = GameUtil.DataManager.GetSpiritData(spirit);
            List<string> conditionalInfos = new List<string>();
            foreach(ConditionalLocString condition in spiritData.conditionalInfo)
            {
                if (condition.condition.Evaluate())
                {
                    conditionalInfos.Add(condition.locString);
                }
            }

            FilingCabinetDisplayInfo spiritFilingCabinetDisplayInfo = new FilingCabinetDisplayInfo(spiritData.general._portraitIcon, spiritData.general._name, conditionalInfos);
            spiritInfo.Add(spiritFilingCabinetDisplayInfo);
        }
        return spiritInfo;
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        if (_promptController != null)
        {
            _promptController.ResetSettings();
        }
    }

    protected override void OnFocused()
    {
        InputPromptControllerPiece.InputPromptSetting backPromptSetting =
            new InputPromptControllerPiece.InputPromptSetting();
        backPromptSetting.visible = true;
        backPromptSetting.promptText = _controls.backPrompt;
        _promptController.SetSettings(_controls.back.inputType, backPromptSetting);

        InputPromptControllerPiece.InputPromptSetting confirmPromptSetting =
            new InputPromptControllerPiece.InputPromptSetting();
        confirmPromptSetting.visible = true;
        confirmPromptSetting.promptText = _controls.confirmPrompt;
        _promptController.SetSettings(_controls.confirm.inputType, confirmPromptSetting);

        base.OnFocused();

        _castedSelector.Focus(activeController);
        _promptController.Focus(activeController);
    }

    /// <summary>
    /// Releases the selector and prompt bar so they stop reading the controller.
    /// </summary>
    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        _castedSelector.UnFocus();
        _promptController.UnFocus();
    }

    /// <summary>
    /// Configurable inputs and localized prompt texts for the confirm and back actions.
    /// </summary>
    [System.Serializable]
    public class Controls
    {
        public ConfigurableInput confirm;
        public LocalizedString confirmPrompt;
        public ConfigurableInput back;
        public LocalizedString backPrompt;
    }
}
