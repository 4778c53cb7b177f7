/*
 * Displays one workstation recipe as a row of required items with inventory counts and a row of
 * reward items. Assigning a recipe rebuilds both rows from the templates; assigning null only
 * empties them. Hovering or pressing recolors the required-item texts, and returning to idle
 * restores them.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class SelectableWorkstationTransformationPiece : SelectableObjectPiece<WorkstationRecipeInfo>
{
    public TextMeshProUGUI _bundleTitle;

    public Transform _itemsToCollectHolder;
    public Transform _rewardsHolder;
    public Color _itemToCollectHoverColor;
    public Color _normalColor;

    public RequirementDisplayComponent _itemRequirementTemplate;
    public ItemStackSelectablePiece _rewardItemTemplate;

    protected override void OnStateChange(SelectionState oldState, SelectionState newState)
    {
        // Only hovered, pressed and idle change colors; any other state keeps the current ones.
        // Every TextMeshProUGUI under each row child is recolored, including nested ones.
        if(newState == SelectionState.Hovered || newState == SelectionState.Pressed) {
            foreach(Transform t in _itemsToCollectHolder) {
                foreach(TextMeshProUGUI txt in t.GetComponentsInChildren<TextMeshProUGUI>()) {
                    txt.color = _itemToCollectHoverColor;
                }
            }
        }else if(newState == SelectionState.Idle) {
            foreach(Transform t in _itemsToCollectHolder) {
                foreach(TextMeshProUGUI txt in t.GetComponentsInChildren<TextMeshProUGUI>()) {
                    txt.color = _normalColor;
                }
            }
        }
    }

    protected override void OnObjectChanged(WorkstationRecipeInfo oldRecipe, WorkstationRecipeInfo newRecipe)
    {
        base.OnObjectChanged(oldRecipe, newRecipe);

        if(newRecipe == null) {
            ClearWorkstationRecipe();
            return;
        }

        SetWorkstationTransformation(newRecipe);
    }

    private void SetWorkstationTransformation(WorkstationRecipeInfo recipe)
    {
        // Destroy is deferred to the end of the frame, so without detaching first childCount would
        // never drop and this loop would not end.
        while(_itemsToCollectHolder.childCount > 0) {
            var child = _itemsToCollectHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        while(_rewardsHolder.childCount > 0) {
            var child = _rewardsHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        // Becomes false if any required item is missing from the main inventory; a recipe with no
        // required items keeps it true.
        bool hasItems = true;
        foreach(ItemData item in recipe.itemsToCollect) {
            RequirementDisplayComponent display = Instantiate(_itemRequirementTemplate, _itemsToCollectHolder);
            display.SetDisplay(item, GameUtil.MainInventory.GetItemCount(item), 1);

            if(!GameUtil.MainInventory.HasItem(item)) {
                hasItems = false;
            }
        }

        foreach(ItemData rewardItem in recipe.rewards) {
            // The title is overwritten for each reward, so it ends with the last reward's name;
            // with no rewards it keeps its previous text.
            _bundleTitle.text = rewardItem.displayName;
            ItemStackSelectablePiece itemPiece = Instantiate(_rewardItemTemplate, _rewardsHolder);
            itemPiece.SetObject(new ItemStack(rewardItem, 1));
            if(hasItems == false) {
                itemPiece.SetState(SelectionState.Hovered, false); //This is just to turn the image red.
            }
        }
    }

    /// <summary>
    /// Empties both rows the same way as SetWorkstationTransformation, detaching each child before
    /// Destroy, but leaves the title text as it was.
    /// </summary>
    private void ClearWorkstationRecipe()
    {
        while(_itemsToCollectHolder.childCount > 0) {
            var child = _itemsToCollectHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        while(_rewardsHolder.childCount > 0) {
            var child = _rewardsHolder.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }
    }
}
