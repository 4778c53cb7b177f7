/*
 * Lists every discovered boat building blueprint in an object selector and passes focus on to that
 * selector and to the input prompts. The editor check makes sure the assigned selector holds
 * blueprint data.
 */
using UnityEngine;
using Rewired;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Gives the generic categorized selector a concrete, non-generic type with no added behavior.
/// </summary>
public class CategorizedBlueprintSelectorPiece : CategorizedSelectorPiece<BoatBuildingData>
{
}

public class BlueprintsDisplay : UIFocusPiece
{
    public InputPromptControllerPiece _promptController;
    public SelectorPiece _blueprintSelector;
    /// <summary>
    /// Typed view of _blueprintSelector, set in Init; OnValidate clears the field when it is not
    /// this type.
    /// </summary>
    ObjectSelectorPiece<BoatBuildingData> _castedSelector;

    protected override void Init()
    {
        base.Init();
        _castedSelector = _blueprintSelector as ObjectSelectorPiece<BoatBuildingData>;
        _castedSelector.EnsureInitialized();
        _promptController.EnsureInitialized();
    }

    protected override void OnShown()
    {
        base.OnShown();

        // Rebuilt each time the display is shown, so blueprints discovered since the last showing
        // appear.
        var list = GameUtil.DataManager._boatBuildingDataTable.GetDatas().FindAll(data => data.Status == KnowledgeStatus.DISCOVERED);

        _castedSelector.Set(list);
    }

    protected override void OnFocused()
    {
        base.OnFocused();

        _promptController.Focus(activeController);
        _castedSelector.Focus(activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();

        _promptController.UnFocus();
        _castedSelector.UnFocus();
    }

    protected override void OnValidate()
    {
        if (GameUtil.ShouldCancelOnValidate(this, gameObject))
        {
            return;
        }

        base.OnValidate();

        // A selector of the wrong type is cleared and logged instead of kept.
        if (_blueprintSelector != null && !(_blueprintSelector is ObjectSelectorPiece<BoatBuildingData>))
        {
            _blueprintSelector = null;
            Debug.LogError("_blueprintSelector must be of type ObjectSelectorPiece<BoatBuildingData>", gameObject);
        }
    }

}
