/*
 * UI panel for choosing a workstation transformation. When shown, it lists every recipe in
 * _recipeTable whose condition passes. While it is focused, back closes it. Confirm, or a click on
 * a transformation piece, crafts the selection if the main inventory covers it: one of each
 * required item is removed, the required items go to TransformationChosen, and the panel hides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class WorkstationTransformationChoiceDisplay : UIFocusPiece
{
  public WorkstationTransformationChoiceDisplay.Controls _controls;
  /// <summary>
  /// Must be an ObjectSelectorPiece&lt;WorkstationRecipeInfo&gt;; Init casts it with as, so any
  /// other type leaves _castedSelector null.
  /// </summary>
  [AssertType(typeof (ObjectSelectorPiece<WorkstationRecipeInfo>))]
  public SelectorPiece _transformationSelector;
  public BaseRaycaster _mouseRaycaster;
  public InputPromptControllerPiece _promptController;
  [HideInInspector]
  public WorkstationRecipeTable _recipeTable;
  public string _actionSound = "Action";
  public string _closeSound = "Close";
  public string _invalidActionSound = "Invalid_Action";
  private ObjectSelectorPiece<WorkstationRecipeInfo> _castedSelector;
  /// <summary>
  /// Called directly on a successful craft, so a handler must be attached before then.
  /// </summary>
  public Action<List<ItemData>> TransformationChosen;

  private void Awake()
  {
    this.EnsureInitialized();
    this.Hide();
    this.UnFocus();
  }

  protected override void Init()
  {
    base.Init();
    this._castedSelector = this._transformationSelector as ObjectSelectorPiece<WorkstationRecipeInfo>;
    this._castedSelector.EnsureInitialized();
    this._promptController.Focus(this.activeController);
  }

  protected override void UpdateFocused()
  {
    base.UpdateFocused();
    // Input is ignored for 0.37 seconds of real time after opening, so timeScale does not change
    // the delay.
    if ((double) Time.realtimeSinceStartup < (double) this.realTimeOpened + 0.17000000178813934 + 0.20000000298023224)
      return;
    string identifier = "StartMenu";
    // The panel also closes when there is no current level or the current level is StartMenu.
    if (this._controls.back.GetInputPositive(this.activeController, true) || LevelTransitioner.GetInstance().CurrentLevel == null || LevelTransitioner.GetInstance().CurrentLevel.IsLevel(in identifier))
    {
      AudioManager.PlaySound("UI", this._closeSound);
      this.Hide();
      return;
    }
    bool clickedTransformation = false;
    // A left-click counts only when the pointer is over a SelectableWorkstationTransformationPiece
    // found through _mouseRaycaster.
    if (Input.GetMouseButtonDown(0))
      clickedTransformation = this.activeController.GetMousedOverComponent<SelectableWorkstationTransformationPiece>(this._mouseRaycaster) != null;
    // Crafting needs the panel to be visible, a confirm press or qualifying click, and a selected
    // entry.
    if (!this.visible || !(this._controls.confirm.GetInputPositive(this.activeController, true) | clickedTransformation) || this._castedSelector.selectedObject == null)
      return;
    if (this._castedSelector.selectedObject.CanCraft((IEnumerable<ItemData>) GameUtil.MainInventory))
    {
      foreach (ItemData itemData in this._castedSelector.selectedObject.itemsToCollect)
        GameUtil.MainInventory.RemoveItem(itemData, 1, false);
      // Rebuilds the list after removal so it reflects the current conditions.
      if (this._recipeTable != null)
        this._castedSelector.Set(this.GetTransformationsList(this._recipeTable));
      this.TransformationChosen(this._castedSelector.selectedObject.itemsToCollect);
      this.Hide();
    }
    else
      AudioManager.PlaySound("UI", this._invalidActionSound);
  }

  protected override void OnShown()
  {
    if (!(this._recipeTable != null))
      return;
    this._castedSelector.Set(this.GetTransformationsList(this._recipeTable));
  }

  /// <summary>
  /// Filters by craft condition only, not by inventory. Each entry shares the recipe's
  /// _requiredItems list, and its reward items come from the reward's GetItemDatas.
  /// </summary>
  public List<WorkstationRecipeInfo> GetTransformationsList(
    WorkstationRecipeTable recipeTable)
  {
    List<WorkstationRecipeInfo> workstationRecipeInfoList = new List<WorkstationRecipeInfo>();
    foreach (WorkstationRecipe recipe in recipeTable._recipes)
    {
      if (recipe._craftCondition.Evaluate())
        workstationRecipeInfoList.Add(new WorkstationRecipeInfo(recipe._requiredItems, recipe.reward.GetItemDatas(), recipe._craftCondition));
    }
    return workstationRecipeInfoList;
  }

  protected override void OnHidden()
  {
    base.OnHidden();
    if (!(this._promptController != null))
      return;
    // Clears the prompt settings made in OnFocused.
    this._promptController.ResetSettings();
  }

  protected override void OnFocused()
  {
    InputPromptControllerPiece.InputPromptSetting backPromptSetting = new InputPromptControllerPiece.InputPromptSetting();
    backPromptSetting.visible = true;
    backPromptSetting.promptText = (string) this._controls.backPrompt;
    // The back and confirm prompt texts are set before base.OnFocused runs. The selector and
    // prompt controller then take focus from the active controller.
    this._promptController.SetSettings(this._controls.back.inputType, backPromptSetting);
    InputPromptControllerPiece.InputPromptSetting confirmPromptSetting = new InputPromptControllerPiece.InputPromptSetting();
    confirmPromptSetting.visible = true;
    confirmPromptSetting.promptText = (string) this._controls.confirmPrompt;
    this._promptController.SetSettings(this._controls.confirm.inputType, confirmPromptSetting);
    base.OnFocused();
    this._castedSelector.Focus(this.activeController);
    this._promptController.Focus(this.activeController);
  }

  protected override void OnFocusLost()
  {
    base.OnFocusLost();
    this._castedSelector.UnFocus();
    this._promptController.UnFocus();
  }

  [Serializable]
  public class Controls
  {
    public ConfigurableInput confirm;
    public LocalizedString confirmPrompt;
    public ConfigurableInput back;
    public LocalizedString backPrompt;
  }
}
