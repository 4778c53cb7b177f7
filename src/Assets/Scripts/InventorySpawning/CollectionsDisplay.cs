/*
 * Wraps one item-stack selector piece so the inventory display base class can drive it. Each
 * filtered-items hook and each enable, disable or select call is forwarded to the selector. While
 * the menu is shown, the selector's selection events are copied back into selectedObject and
 * selectedPiece. Showing subscribes to those events and syncs the current selection; hiding
 * unsubscribes, hides the reward piece and drops focus. While focused, cancel hides the menu and
 * accept tries to claim the next reward of the category selected in the reward piece.
 */
using System.Collections.Generic;
using UnityEngine;

// The collections menu: the items of every collection in a selector (unseen ones disabled), the reward piece of the selected category.
public class CollectionsDisplay : BasePlayerInventoryDisplay
{
    [System.Serializable]
    public class Components
    {
        /// <summary>
        /// Must be an ObjectSelectorPiece&lt;ItemStack&gt;. Init casts it with "as", so any other
        /// selector type leaves the cast selector null.
        /// </summary>
        public SelectorPiece itemStackSelector;
        /// <summary>
        /// Optional: each use checks it for null, and without it TryCollectReward returns at once.
        /// </summary>
        public CollectionsRewardPiece rewardPiece;
    }

    public Components _components;
    public InputType _backInput = InputType.ACTION_CANCEL;
    public InputType _collectRewardInput = InputType.ACTION_ACCEPT;

    [HideInInspector]
    public Character _interactingCharacter;
    [HideInInspector]
    public SeeCollectionsInteractionResponse _seeCollectionsInteractionResponse;
    private ObjectSelectorPiece<ItemStack> _castedSelector;

    /// <summary>
    /// Calls EnsureInitialized before returning, so the cast done in Init is in place even when
    /// this is read early.
    /// </summary>
    public ObjectSelectorPiece<ItemStack> _castedItemStackSelector
    {
        get
        {
            EnsureInitialized();
            return _castedSelector;
        }
    }

    protected override void Init()
    {
        base.Init();
        _castedSelector = _components.itemStackSelector as ObjectSelectorPiece<ItemStack>;
        // Readies the selector here so that the later Set, Add and event subscriptions act on an
        // initialized selector.
        _castedSelector.EnsureInitialized();
    }

    protected override void OnShown()
    {
        base.OnShown();
        // Subscribed on each showing and removed in OnHidden, so repeated show/hide cycles don't
        // stack handlers.
        _castedItemStackSelector.SelectedObjectChanged += OnItemSelectionChanged;
        _castedItemStackSelector.SelectedPieceChanged += OnPieceSelectionChanged;
        // Copies the selection now, because the events only report later changes.
        selectedObject = _castedItemStackSelector.selectedObject;
        selectedPiece = _castedItemStackSelector.selectedPiece;
        if (_components.rewardPiece != null)
        {
            _components.rewardPiece.Show();
        }
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        _castedItemStackSelector.SelectedObjectChanged -= OnItemSelectionChanged;
        _castedItemStackSelector.SelectedPieceChanged -= OnPieceSelectionChanged;
        if (_components.rewardPiece != null)
        {
            _components.rewardPiece.Hide();
        }
        // A hidden menu loses focus, so UpdateFocused stops reading its input.
        UnFocus();
    }

    protected override void OnFocused()
    {
        base.OnFocused();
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
        // Ignores input for 0.17 s of real time after focus is gained, so the press that focused
        // the menu isn't read again as cancel or accept. Real time keeps this delay running while
        // the game's time scale is zero.
        if (Time.realtimeSinceStartup < realTimeFocused + 0.17f)
        {
            return;
        }
        // If cancel and accept both start on the same frame, cancel wins.
        if (activeController.GetActionStart(_backInput))
        {
            Hide();
        }
        else if (activeController.GetActionStart(_collectRewardInput))
        {
            TryCollectReward();
        }
    }

    private void TryCollectReward()
    {
        // There is nothing to claim without a reward piece or a selected category.
        if (_components.rewardPiece == null || _components.rewardPiece._selectorPiece.selectedObject == null)
        {
            return;
        }
        Category category = _components.rewardPiece._selectorPiece.selectedObject;
        CollectionsManager manager = GameUtil.CollectionsManager;
        CollectionReward reward = manager.FindNextRewardForCategory(category);
        // Refuses with the invalid sound in three cases: the category has no next reward,
        // CanGetReward rejects the current completion for the reward's percentage, or that
        // percentage was already rewarded.
        if (reward == null || !manager.CanGetReward(manager.GetCompletionPercentage(category), reward.completionPercentage) || manager.HasBeenRewarded(category, reward.completionPercentage))
        {
            AudioManager.PlaySound("UI", "Invalid_Action");
            return;
        }
        manager.AddReward(category);
        AudioManager.PlaySound("UI", "Action");
        if (_seeCollectionsInteractionResponse != null)
        {
            _seeCollectionsInteractionResponse.RewardAcquired();
        }
        // Refreshes the reward piece after the claim has changed the manager's state.
        _components.rewardPiece.UpdateRewardDisplay();
    }

    /// <summary>
    /// Keeps the base display's selection in step with the selector while the menu is shown.
    /// </summary>
    private void OnItemSelectionChanged()
    {
        selectedObject = _castedItemStackSelector.selectedObject;
    }

    private void OnPieceSelectionChanged()
    {
        selectedPiece = _castedItemStackSelector.selectedPiece;
    }

    /// <summary>
    /// Called by the base display when its filtered list changes; each of these hooks mirrors the
    /// change into the selector.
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

    /// <summary>
    /// The selector holds the options, so enabling, disabling, selecting and resetting are all
    /// passed straight to it.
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
