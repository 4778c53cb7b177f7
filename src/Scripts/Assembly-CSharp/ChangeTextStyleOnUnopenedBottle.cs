/*
 * Switches between two text objects depending on whether the selected item is a document that has
 * not been opened yet. The state is refreshed on enable, whenever the selection changes and
 * whenever any document is opened. Both subscriptions are removed on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeTextStyleOnUnopenedBottle : MonoBehaviour
{
    public GameObject textToDisable;
    public GameObject textToEnable;
    public SelectorPiece itemStackSelectorPiece;

    private ObjectSelectorPiece<ItemStack> cachedStackSelector;

    void OnEnable()
    {
        cachedStackSelector = itemStackSelectorPiece as ObjectSelectorPiece<ItemStack>;
        // Refreshing before subscribing makes the texts match the current selection right away.
        UpdateToggles();
        cachedStackSelector.SelectedObjectChanged += UpdateToggles;
        GameUtil.DocumentManager.DocumentOpened += OnDocumentOpened;
    }

    void OnDisable()
    {
        GameUtil.DocumentManager.DocumentOpened -= OnDocumentOpened;
        cachedStackSelector.SelectedObjectChanged -= UpdateToggles;
    }

    private void OnDocumentOpened<T>(T doc)
    {
        UpdateToggles();
    }

    void UpdateToggles()
    {
        // With no selector, selection or item, the toggles keep whatever state they already had.
        if (cachedStackSelector == null) { return; }
        if (cachedStackSelector.selectedObject == null) { return; }
        if (cachedStackSelector.selectedObject.Item == null) { return; }
        var bottle = cachedStackSelector.selectedObject.Item as DocumentData;

        // Items that are not documents show the default text.
        if(bottle == null) { SetToggles(false); return; }

        if (GameUtil.DocumentManager.HasBeenOpened(bottle))
        {
            SetToggles(false);
        }
        else
        {
            SetToggles(true);
        }
    }

    void SetToggles(bool val)
    {
        // true means unopened: textToEnable is shown and textToDisable is hidden.
        textToDisable.SetActive(!val);
        textToEnable.SetActive(val);
    }

    private void OnValidate()
    {
        if (itemStackSelectorPiece != null && itemStackSelectorPiece as ObjectSelectorPiece<ItemStack> == null)
        {
            itemStackSelectorPiece = null;
            Debug.LogError("itemStackSelectorPiece must be of type ObjectSelector<ItemStack>");
        }
    }
}
