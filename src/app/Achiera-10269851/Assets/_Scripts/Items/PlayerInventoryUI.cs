/*
 * Inventory screen that mirrors the base class's filtered item list into an ItemStack selector and
 * lets the player open documents from it. The base filtered-list callbacks and the enable, disable
 * and selection calls are all forwarded to that selector. While shown, the screen copies the
 * selector's selected object and piece into its own fields and shows the confirm prompt only for
 * documents. Focus is handed to the selector. Opening a document moves focus to the document UI,
 * and focus returns to the selector when that UI is hidden. Init must run before the piece is
 * shown, because the selector cast happens there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class PlayerInventoryUI : BasePlayerInventoryDisplay
{
    [Serializable]
    public class Controls
    {
        public ConfigurableInput back;
        public ConfigurableInput altBack;
        public string            backPrompt;
        public LocalizedString   locBackPrompt;
        public ConfigurableInput confirmSelect;
        public string            confirmSelectPrompt;
        public LocalizedString   locConfirmSelectPrompt;
    }

    [Serializable]
    public class Components
    {
        public SelectorPiece                        itemStackSelector;
        public PlayerOpenDocumentUI                 documentUI;
        public InputPromptUI                        selectConfirmPrompt;
        public GraphicRaycaster                     mouseRaycaster;
    }

    /// <summary>
    /// Controls holds the input bindings and prompt texts; Components holds the scene references
    /// used below.
    /// </summary>
    public Controls   _controls;
    public Components _components;

    private ObjectSelectorPiece<ItemStack> _castedItemStackSelector;

    protected override void Init()
    {
        base.Init();

        // OnValidate rejects other selector types, so the cast holds whenever the field is set.
        _castedItemStackSelector = _components.itemStackSelector as ObjectSelectorPiece<ItemStack>;
        // Ensures the selector is initialized before the base class starts forwarding items to it.
        _castedItemStackSelector.EnsureInitialized();
    }

    protected override void OnShown()
    {
        base.OnShown();

        _castedItemStackSelector.SelectedObjectChanged += OnItemSelectionChanged;
        _castedItemStackSelector.SelectedPieceChanged  += OnPieceSelectionChanged;

        // Copied now because the change handlers only fire on later changes.
        selectedObject = _castedItemStackSelector.selectedObject;
        selectedPiece  = _castedItemStackSelector.selectedPiece;

        if (selectedObject != null)
        {
            ShowHideDocumentPrompt();
        }
    }

    protected override void OnHidden()
    {
        base.OnHidden();

        _castedItemStackSelector.SelectedObjectChanged -= OnItemSelectionChanged;
        _castedItemStackSelector.SelectedPieceChanged  -= OnPieceSelectionChanged;

        //make sure its cleaned up before its hidden
        UnFocus();
    }

    protected override void OnFocused()
    {
        // Prompt settings are applied before base.OnFocused; the confirm prompt starts hidden and
        // is shown per selection by ShowHideDocumentPrompt.
        InputPromptControllerPiece.InputPromptSetting selectPromptSetting = new InputPromptControllerPiece.InputPromptSetting();
        selectPromptSetting.promptText = _controls.locConfirmSelectPrompt;
        selectPromptSetting.visible    = false;
        _promptController.SetSettings(_controls.confirmSelect.inputType, selectPromptSetting);
        InputPromptControllerPiece.InputPromptSetting backPromptSetting = new InputPromptControllerPiece.InputPromptSetting();
        backPromptSetting.visible    = true;
        backPromptSetting.promptText = _controls.locBackPrompt;
        _promptController.SetSettings(_controls.back.inputType, backPromptSetting);

        base.OnFocused();
        // Input navigation is handled by the selector with the same controller.
        _castedItemStackSelector.Focus(activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();

        _castedItemStackSelector.UnFocus();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        // Back, alt back, or loss of player control all close the screen, but not while the
        // document UI has focus.
        if (_controls.back.GetInputPositive(activeController, true) ||
            _controls.altBack.GetInputPositive(activeController, true) ||
            !activeController.IsPlayerControlled())
        {
            if (!_components.documentUI.focused)
            {
                Hide();
                return;
            }
        }

        bool mouseDown = false;
        // mouseDown is set only if the click selected a stack that is in the selector.
        if (Input.GetMouseButtonDown(0))
        {
            SelectableObjectPiece<ItemStack> selectable = activeController.GetMousedOverComponent<SelectableObjectPiece<ItemStack>>(_components.mouseRaycaster);
            if (selectable != null)
            {
                mouseDown = _castedItemStackSelector.TrySelectObject(selectable.target);
            }
        }

        // Acts only for document items and only while the selector, not the document UI, has
        // focus.
        if ((_controls.confirmSelect.GetInputPositive(activeController, true) || mouseDown) && 
            _castedItemStackSelector.focused && 
            selectedObject != null &&
            selectedObject.Item != null &&
            selectedObject.Item is DocumentData)
        {
           
            DocumentData asDocument = selectedObject.Item as DocumentData;
            _components.documentUI.SetDocument(asDocument);
            SelectableObjectPiece<ItemStack> asObjectPiece = selectedPiece as SelectableObjectPiece<ItemStack>;
            // Re-applies the piece's own target to refresh the slot.
            asObjectPiece.ForceUpdate(asObjectPiece.target, asObjectPiece.target);

            // The document is always handed to the document UI, but the UI is shown only when
            // ShouldOpen allows it.
            if (_components.documentUI.ShouldOpen(asDocument))
            {
                _components.documentUI.Show();
                _components.documentUI.Focus(activeController);
                // When the document UI hides, focus returns to the selector through
                // OnDocumentPieceHidden.
                _components.documentUI.PieceHidden += OnDocumentPieceHidden;

                _castedItemStackSelector.UnFocus();
                // Clears the hover look so the slot does not appear active behind the open
                // document.
                asObjectPiece.SetState(SelectablePiece.SelectionState.Normal);
            }
        }
    }

    private void OnDocumentPieceHidden()
    {
        _castedItemStackSelector.Focus(activeController);
    }

    /// <summary>
    /// A new selection closes any open document before the prompt is updated for the new item.
    /// </summary>
    private void OnItemSelectionChanged()
    {
        _components.documentUI.Hide();
        _components.documentUI.UnFocus();
        selectedObject = _castedItemStackSelector.selectedObject;
        ShowHideDocumentPrompt();
    }

    /// <summary>
    /// The confirm prompt appears only for DocumentData items, matching what the confirm input can
    /// open.
    /// </summary>
    private void ShowHideDocumentPrompt()
    {
        if (selectedObject != null && selectedObject.Item != null && selectedObject.Item is DocumentData)
            _components.selectConfirmPrompt.Show();
        else
            _components.selectConfirmPrompt.Hide();
    }

    /// <summary>
    /// Kept separate from the object change because the selector raises two separate events.
    /// </summary>
    private void OnPieceSelectionChanged()
    {
        selectedPiece = _castedItemStackSelector.selectedPiece;
    }

    /// <summary>
    /// The base filtered-list callbacks map one to one onto the selector, so its order follows
    /// filteredItems.
    /// </summary>
    protected override void OnFilteredItemsSet()
    {
        _castedItemStackSelector.Set(filteredItems);
    }

    protected override void OnFilteredItemsCleared()
    {
        _castedItemStackSelector.Clear();
    }

    protected override void OnFilteredStackAdded(ItemStack stack)
    {
        _castedItemStackSelector.Add(stack);
    }

    protected override void OnFilteredStacksAdded(IEnumerable<ItemStack> stacks)
    {
        _castedItemStackSelector.AddRange(stacks);
    }

    protected override void OnFilteredStackRemoved(ItemStack stack)
    {
        _castedItemStackSelector.Remove(stack);
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        if (_components.itemStackSelector != null)
        {
            // A selector of the wrong type is cleared so Init never casts it.
            if (!(_components.itemStackSelector is ObjectSelectorPiece<ItemStack>))
            {
                _components.itemStackSelector = null;
                Debug.LogError("objectSelector must be of type ObjectSelectorPiece<ItemStack>");
            }
        }
    }

    /// <summary>
    /// The enable, disable and selection overrides below delegate directly to the selector.
    /// </summary>
    public override void DisableOption(ItemStack disableObject)
    {
        _castedItemStackSelector.DisableOption(disableObject);
    }

    public override void EnableOption(ItemStack enableObject)
    {
        _castedItemStackSelector.EnableOption(enableObject);
    }

    public override void EnableAll()
    {
        _castedItemStackSelector.EnableAll();
    }

    public override void DisableAll()
    {
        _castedItemStackSelector.DisableAll();
    }

    public override bool TrySelectObject(ItemStack obj, bool immediate = false)
    {
        return _castedItemStackSelector.TrySelectObject(obj, immediate);
    }

    public override void ResetSelection()
    {
        _castedItemStackSelector.ResetSelection();
    }
}
