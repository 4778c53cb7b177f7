/// <summary>
/// A two-panel trade window between the player's inventory and a target inventory, driven by the
/// trade events and state of BasePlayerTradeUI. The player-side selector lists the base class's
/// filtered items and greys out its disabled items. The target-side selector mirrors the target's
/// slots and is rebuilt whenever an item moves or the target changes. While the window has focus,
/// the move input or a mouse click calls TradeItem with the player inventory and the selected
/// stack. Back calls TradeItem with the target inventory and the latest traded stack, or closes the
/// window, and commit fires TradeCommitted.
/// </summary>
public class SimplePlayerTradeUI : BasePlayerTradeUI
{
    [System.Serializable]
    public class Controls
    {
        public ConfigurableInput back;

        public string closePrompt;

        public LocalizedString locClosePrompt;

        public string undoPrompt;

        public LocalizedString locUndoPrompt;

        public ConfigurableInput moveItem;

        public string defaultMovePrompt;

        public LocalizedString locDefaultMovePrompt;

        public ConfigurableInput commitTrade;

        public string defaultCommitPrompt;

        public LocalizedString locDefaultCommitPrompt;
    }

    [System.Serializable]
    public class Components
    {
        public SelectorPiece itemStackSelector;

        public SelectorPiece tradeTargetItemStackSelector;

        public TMPro.TextMeshProUGUI windowTitle;

        public UnityEngine.GameObject originalCategoryDisplay;

        public UnityEngine.GameObject overrideCategoryDisplay;

        public TMPro.TextMeshProUGUI categoryOverrideTitle;

        public UnityEngine.UI.GraphicRaycaster mouseRaycaster;

        public UnityEngine.GameObject greyOutActionToast;
    }

    public SimplePlayerTradeUI.Controls _controls;

    public SimplePlayerTradeUI.Components _components;

    /// <summary>
    /// Typed views of the serialized selectors, set in Init. OnValidate limits the serialized
    /// fields to ObjectSelectorPiece&lt;ItemStack&gt; or null.
    /// </summary>
    protected ObjectSelectorPiece<ItemStack> _castedItemStackSelector;

    protected ObjectSelectorPiece<ItemStack> _castedTargetStackSelector;

    private string _cachedWindowTitle;

    /// <summary>
    /// Undo list: OnItemTraded appends to it, OnItemReturned removes from it, and back takes the
    /// last entry. OnShown seeds it with the target's existing non-null stacks, so those can be
    /// sent back too.
    /// </summary>
    protected System.Collections.Generic.List<ItemStack> _tradedItems = new System.Collections.Generic.List<ItemStack>();

    protected override void OnTargetInventoryChanged()
    {
        // The target panel is rebuilt only while the window is shown; OnShown rebuilds it anyway.
        if (this.visible)
        {
            this.UpdateSelector();
        }
    }

    protected override void OnItemTraded(ItemStack item)
    {
        // The target panel is rebuilt first. Then the stack is recorded and the back prompt is
        // refreshed, which switches it to undo once the list has entries.
        this.UpdateSelector();
        if (item != null)
        {
            this._tradedItems.Add(item);
        }
        this.SetBackPrompt();
        this.CheckGreyOutActionToast(item);
    }

    protected override void OnItemReturned(ItemStack item)
    {
        this.UpdateSelector();
        if (item != null)
        {
            // List.Remove drops the first equal entry, which is not necessarily the last one.
            this._tradedItems.Remove(item);
        }
        this.SetBackPrompt();
        this.CheckGreyOutActionToast(item);
    }

    protected override void Init()
    {
        base.Init();
        this._castedItemStackSelector = this._components.itemStackSelector as ObjectSelectorPiece<ItemStack>;
        this._castedTargetStackSelector = this._components.tradeTargetItemStackSelector as ObjectSelectorPiece<ItemStack>;
        // Both selectors are initialized here, before the window is first shown.
        this._castedItemStackSelector.EnsureInitialized();
        this._castedTargetStackSelector.EnsureInitialized();
    }

    protected override void OnShown()
    {
        base.OnShown();
        this._components.windowTitle.text = "";
        // These subscriptions pair with the unsubscribes in OnHidden. The current selection is
        // copied next because the events only report later changes.
        this._castedItemStackSelector.SelectedObjectChanged += new System.Action(this.OnItemSelectionChanged);
        this._castedItemStackSelector.SelectedPieceChanged += new System.Action(this.OnPieceSelectionChanged);
        this.selectedObject = this._castedItemStackSelector.selectedObject;
        this.selectedPiece = this._castedItemStackSelector.selectedPiece;
        this._tradedItems.Clear();
        // The toast starts out shown; it is hidden below only if the first target stack has at
        // least one item.
        this.CheckGreyOutActionToast(null);
        if (this.targetInventory != null)
        {
            this._tradedItems.AddRange(this.targetInventory.GetItems().FindAll((ItemStack stack) => stack != null));
            this._castedTargetStackSelector.gameObject.SetActive(true);
            // For a Container target, the container's stack size limit is applied to the first
            // recorded stack before the toast is checked against that stack.
            if (this._tradedItems != null && this._tradedItems.Count > 0 && this.targetInventory is Container)
            {
                this._tradedItems[0]._maxQuantity = (this.targetInventory as Container)._maxStackSize;
                this._tradedItems[0].Add(0);
                this.CheckGreyOutActionToast(this._tradedItems[0]);
            }
        }
        // Prompts are reset to their defaults on every show, which replaces any override made
        // before showing.
        this.SetBackPrompt();
        this.SetCommitPrompt(null);
        this.SetTradePrompt(null);
        this.UpdateSelector();
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        this._castedItemStackSelector.SelectedObjectChanged -= new System.Action(this.OnItemSelectionChanged);
        this._castedItemStackSelector.SelectedPieceChanged -= new System.Action(this.OnPieceSelectionChanged);
        this._castedItemStackSelector.EnableAll();
        this._castedTargetStackSelector.gameObject.SetActive(false);
        this._components.windowTitle.text = "";
        this._components.originalCategoryDisplay.SetActive(true);
        this._components.overrideCategoryDisplay.SetActive(false);
        this.UnFocus();
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        this._castedItemStackSelector.Focus(this.activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        this._castedItemStackSelector.UnFocus();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        // This uses unscaled real time, so the delay after opening still counts down while the
        // game's time scale is paused.
        if (UnityEngine.Time.realtimeSinceStartup < this.realTimeOpened + GameConst.TIME_BETWEEN_UI_INPUTS)
        {
            return;
        }
        bool hasMouseSelected = false;
        if (UnityEngine.Input.GetMouseButtonDown(0))
        {
            // A left click over a stack piece, found through the mouse raycaster, selects that
            // stack. A successful selection acts like the move input below.
            SelectableObjectPiece<ItemStack> mousedOverComponent = this.activeController.GetMousedOverComponent<SelectableObjectPiece<ItemStack>>(this._components.mouseRaycaster);
            if (mousedOverComponent != null)
            {
                hasMouseSelected = this._castedItemStackSelector.TrySelectObject(mousedOverComponent.target, false);
            }
        }
        if (this._controls.back.GetInputPositive(this.activeController, true))
        {
            // When moves are recorded, back undoes the newest one instead of closing. The return
            // keeps move and commit from also running in the same frame.
            if (this._tradedItems.Count > 0)
            {
                ActionDelegateOverride.Invoke<Inventory, ItemStack>(this.TradeItem, this.targetInventory, this._tradedItems[this._tradedItems.Count - 1]);
                return;
            }
            this.Hide();
            return;
        }
        // The non-short-circuit | evaluates both sides, so the move input is always polled.
        if (this._controls.moveItem.GetInputPositive(this.activeController, true) | hasMouseSelected)
        {
            // A null or disabled selection trades nothing, but the action sound still plays.
            if (!this.disabledItems.Contains(this.selectedObject) && this.selectedObject != null)
            {
                ActionDelegateOverride.Invoke<Inventory, ItemStack>(this.TradeItem, this.inventory, this.selectedObject);
            }
            AudioManager.PlaySound("UI", "Action");
        }
        if (this._controls.commitTrade.GetInputPositive(this.activeController, true))
        {
            ActionDelegateOverride.Invoke(this.TradeCommitted);
            AudioManager.PlaySound("UI", "Action");
        }
    }

    private void OnItemSelectionChanged()
    {
        this.selectedObject = this._castedItemStackSelector.selectedObject;
    }

    private void OnPieceSelectionChanged()
    {
        this.selectedPiece = this._castedItemStackSelector.selectedPiece;
    }

    protected override void OnFilteredItemsSet()
    {
        this._castedItemStackSelector.Set(this.filteredItems);
    }

    protected override void OnFilteredItemsCleared()
    {
        this._castedItemStackSelector.Clear();
    }

    protected override void OnFilteredStackAdded(ItemStack stack)
    {
        this._castedItemStackSelector.Add(stack);
    }

    protected override void OnFilteredStacksAdded(System.Collections.Generic.IEnumerable<ItemStack> stacks)
    {
        this._castedItemStackSelector.AddRange(stacks);
    }

    protected override void OnFilteredStackRemoved(ItemStack stack)
    {
        this._castedItemStackSelector.Remove(stack);
    }

    /// <summary>
    /// Every option is re-enabled first, so only the current disabledItems end up greyed out.
    /// </summary>
    protected override void OnDisabledItemsSet()
    {
        this._castedItemStackSelector.EnableAll();
        foreach (ItemStack obj in this.disabledItems)
        {
            this._castedItemStackSelector.DisableOption(obj);
        }
    }

    protected override void OnDisabledItemAdded(ItemStack stack)
    {
        this._castedItemStackSelector.DisableOption(stack);
    }

    protected override void OnDisabledItemRemoved(ItemStack stack)
    {
        this._castedItemStackSelector.EnableOption(stack);
    }

    /// <summary>
    /// The target panel shows one cell per capacity slot. For example, capacity 6 with 4 raw slots
    /// fills cells 0–3 and leaves cells 4 and 5 null; raw slots beyond the capacity are not shown.
    /// </summary>
    private void UpdateSelector()
    {
        // With no target, the panel is emptied.
        if (this.targetInventory == null)
        {
            this._castedTargetStackSelector.Clear();
            return;
        }
        ItemStack[] targetSlots = null;
        targetSlots = new ItemStack[this.targetInventory._capacity];
        System.Collections.Generic.List<ItemStack> rawItemSlots = this.targetInventory.GetRawItemSlots();
        int slotIndex = 0;
        while (slotIndex < rawItemSlots.Count && slotIndex < targetSlots.Length)
        {
            targetSlots[slotIndex] = rawItemSlots[slotIndex];
            slotIndex++;
        }
        this._castedTargetStackSelector.Set(targetSlots);
    }

    private void SetBackPrompt()
    {
        // Back reads as undo while any traded item is recorded, and as close otherwise.
        InputPromptControllerPiece.InputPromptSetting promptSetting = new InputPromptControllerPiece.InputPromptSetting
        {
            visible = true,
            promptText = this._tradedItems.Count > 0 ? this._controls.locUndoPrompt : this._controls.locClosePrompt
        };
        this._promptController.SetSettings(this._controls.back.inputType, promptSetting);
    }

    private void SetTradePrompt(string textOverride = null)
    {
        // A null override falls back to the localized default move prompt.
        InputPromptControllerPiece.InputPromptSetting promptSetting = new InputPromptControllerPiece.InputPromptSetting
        {
            visible = true,
            promptText = ((textOverride == null) ? this._controls.locDefaultMovePrompt : textOverride)
        };
        this._promptController.SetSettings(this._controls.moveItem.inputType, promptSetting);
    }

    private void SetCommitPrompt(string textOverride = null)
    {
        // A null override falls back to the localized default commit prompt.
        InputPromptControllerPiece.InputPromptSetting promptSetting = new InputPromptControllerPiece.InputPromptSetting
        {
            visible = true,
            promptText = ((textOverride == null) ? this._controls.locDefaultCommitPrompt : textOverride)
        };
        this._promptController.SetSettings(this._controls.commitTrade.inputType, promptSetting);
    }

    public override void OverrideTradeText(string textOverride)
    {
        // Calling this before the window is shown only logs an error and still applies the text,
        // which OnShown then resets to the default.
        if (!this.visible)
        {
            UnityEngine.Debug.LogError("Overrides must be done after showing the UI", this.gameObject);
        }
        this.SetTradePrompt(textOverride);
    }

    public override void OverrideCommitText(string textOverride)
    {
        if (!this.visible)
        {
            UnityEngine.Debug.LogError("Overrides must be done after showing the UI", this.gameObject);
        }
        this.SetCommitPrompt(textOverride);
    }

    public override void OverrideTargetWindowTitle(string textOverride)
    {
        // The same check applies here, and OnShown also blanks the title, so a title set before
        // showing does not survive.
        if (!this.visible)
        {
            UnityEngine.Debug.LogError("Overrides must be done after showing the UI", this.gameObject);
        }
        this._components.windowTitle.text = textOverride;
    }

    public override void OverrideCategoryTitle(string textOverride)
    {
        // This also logs but still applies the text. OnShown does not reset the category title,
        // but OnHidden switches back to the original category display.
        if (!this.visible)
        {
            UnityEngine.Debug.LogError("Overrides must be done after showing the UI", this.gameObject);
        }
        this._components.originalCategoryDisplay.SetActive(false);
        this._components.overrideCategoryDisplay.SetActive(true);
        this._components.categoryOverrideTitle.text = textOverride;
    }

    /// <summary>
    /// The toast is hidden only for a stack with at least one item; null or empty stacks show it.
    /// Nothing happens when no toast is assigned.
    /// </summary>
    private void CheckGreyOutActionToast(ItemStack item)
    {
        if (this._components.greyOutActionToast != null)
        {
            if (item != null && item.Quantity >= 1)
            {
                this._components.greyOutActionToast.SetActive(false);
                return;
            }
            this._components.greyOutActionToast.SetActive(true);
        }
    }

    protected override void OnValidate()
    {
        base.OnValidate();
        // A component of the wrong type is cleared with an error, so the Init casts only ever see
        // null or the right type.
        if (this._components.itemStackSelector != null && !(this._components.itemStackSelector is ObjectSelectorPiece<ItemStack>))
        {
            this._components.itemStackSelector = null;
            UnityEngine.Debug.LogError("objectSelector must be of type ObjectSelectorPiece<ItemStack>");
        }
        if (this._components.tradeTargetItemStackSelector != null && !(this._components.tradeTargetItemStackSelector is ObjectSelectorPiece<ItemStack>))
        {
            this._components.tradeTargetItemStackSelector = null;
            UnityEngine.Debug.LogError("tradeTargetItemStackSelector must be of type ObjectSelectorPiece<ItemStack>");
        }
    }

    /// <summary>
    /// Selection requests go straight to the player-side selector.
    /// </summary>
    public override bool TrySelectObject(ItemStack obj, bool immediate = false)
    {
        return this._castedItemStackSelector.TrySelectObject(obj, immediate);
    }

    public override void ResetSelection()
    {
        this._castedItemStackSelector.ResetSelection();
    }
}
