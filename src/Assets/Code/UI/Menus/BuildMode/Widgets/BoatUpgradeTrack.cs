/*
 * Shows the boat's fixed sequence of upgrades as a grid of selectable pieces, one per entry in the
 * boat manager's upgrade order, along with the selected entry's item requirements, glim cost and
 * description. Pieces before the next upgrade are marked used, the next one is selectable and
 * later ones are disabled. While focused, the purchase input or a left click buys the next upgrade
 * only when that piece is selected. Buying checks currency and inventory, deducts both, advances
 * the boat upgrade, then refreshes the track and the requirements. Focusing subscribes
 * UpdateRequirements to selection changes and losing focus unsubscribes it, so the two must stay
 * paired.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class BoatUpgradeTrack : UIFocusPiece
{
    public GridSelectorPiece _upgradeSelector;

    public Transform _requirementsContainer;
    public RequirementDisplayComponent _requirementsTemplate;
    public TextMeshProUGUI _descriptionText;
    public TextMeshProUGUI _glimCost;
    public ConfigurableInput _purchaseInput;
    public UpgradeTrackDisplay _upgradeTrackDisplay;

    private List<SelectablePiece> _upgradePieces = new List<SelectablePiece>();

    /// <summary>
    /// One past the boat's current upgrade index; for example, UpgradeIndex 1 makes piece 2 the
    /// next one that can be bought.
    /// </summary>
    private int nextUpgradeIndex { get { return GameUtil.BoatManager.UpgradeIndex + 1; } }
    private int upgradeCount {  get { return GameUtil.BoatManager._upgradeOrder.Count;  } }
    private int currentMoney 
    {
        get { return GameUtil.CurrencyManager.currency; }
        set { GameUtil.CurrencyManager.currency = value; }
    }

    protected override void Init()
    {
        base.Init();

        _upgradeSelector.EnsureInitialized();

        // Pieces are taken in child order of the grid content, and that order must match
        // _upgradeOrder.
        foreach(Transform child in _upgradeSelector._gridSettings.content)
        {
            _upgradePieces.Add(child.GetComponent<SelectablePiece>());
        }

        // A mismatch is only logged; UpdateTrackStatus then stops at whichever list is shorter.
        if(_upgradePieces.Count != upgradeCount)
        {
            Debug.LogError("Warning not enough UI Pieces for upgrade track!!!");
        }

        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Normal);
    }

    protected override void OnShown()
    {
        base.OnShown();
        _upgradeSelector.Show();
        UpdateTrackStatus();
        // Selects the first piece and completes the transition at once, so no animation shows when
        // the track appears.
        ResetSelection();
        UpdateRequirements();
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Normal);
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        ResetSelection();

        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Hovered);
        _upgradeSelector.Focus(activeController);

        UpdateRequirements();
        // Each focus adds one subscription and OnFocusLost removes one.
        _upgradeSelector.SelectedPieceChanged += UpdateRequirements;
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        // The purchase is offered only while the selector is on the next upgrade; a left click
        // anywhere counts as the purchase input.
        if(_upgradeSelector.currentIndex == nextUpgradeIndex)
        {
            if(_purchaseInput.GetInputPositive(activeController) || Input.GetMouseButtonDown(0))
            {
                TryPurchase();
            }
        }
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();

        _upgradeSelector.UnFocus();
        _upgradeSelector.SelectedPieceChanged -= UpdateRequirements;
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Normal);
    }

    private void UpdateTrackStatus()
    {
        for(int i = 0; i < upgradeCount; ++i)
        {
            if(i >= _upgradePieces.Count)
            {
                break;
            }

            // For example, nextUpgradeIndex 2 marks pieces 0 and 1 used, enables piece 2 and
            // disables piece 3 onward.
            if(i < nextUpgradeIndex)
            {
                _upgradePieces[i].EnableSelectable();
                _upgradePieces[i].MarkAsUsed();
            }
            else if (i == nextUpgradeIndex)
            {
                _upgradePieces[i].EnableSelectable();
            }
            else 
            {
                _upgradePieces[i].DisableSelectable();
            }
        }
    }

    private void UpdateRequirements()
    {
        // Children are copied into a list before the destroy loop because detaching them while
        // enumerating the transform would change what is being enumerated. Each one is detached
        // first because Destroy happens at the end of the frame.
        List<Transform> transformToRemove = new List<Transform>();

        foreach(Transform child in _requirementsContainer)
        {
            transformToRemove.Add(child);
        }

        foreach(Transform t in transformToRemove)
        {
            t.parent = null;
            Destroy(t.gameObject);
        }

        // The cost shows 0 when the selection is past the last upgrade; the description text is
        // then left unchanged.
        _glimCost.text = 0.ToString();

        if(_upgradeSelector.currentIndex >= upgradeCount)
        {
            return;
        }

        BoatData data = GameUtil.BoatManager._upgradeOrder[_upgradeSelector.currentIndex];

        foreach(BoatData.RequiredItem requiredItem in data.requiredItems)
        {
            RequirementDisplayComponent newElement = Instantiate<RequirementDisplayComponent>(_requirementsTemplate, _requirementsContainer);
            newElement.SetDisplay(requiredItem.item, GameUtil.MainInventory.GetItemCount(requiredItem.item), requiredItem.quantity);
            Vector3 position = newElement.transform.localPosition;
            position.z = 0;
            newElement.transform.localPosition = position;
        }

        _glimCost.text = data.glimCost.ToString();
        // Red means current currency is below the upgrade's glim cost.
        _glimCost.color = currentMoney < data.glimCost ? Color.red : Color.white;

        _descriptionText.text = GameUtil.CylevoTextParser.Parse(data.locDescription);
    }

    private void ResetSelection()
    {
        _upgradeSelector.Select(0);
        _upgradeSelector.ForceCompleteTransition();
    }

    /// <summary>
    /// Reads the next upgrade from the boat manager rather than the selected piece, relying on
    /// UpdateFocused to call it only when those match. It returns silently when currency or items
    /// fall short. Costs are deducted before UpgradeBoat, and the views are refreshed afterwards so
    /// they use the new index.
    /// </summary>
    private void TryPurchase()
    {
        BoatData data = GameUtil.BoatManager.GetNextUpgradeData();
        if(currentMoney < data.glimCost)
        {
            return;
        }

        if(!GameUtil.MainInventory.MeetInventoryRequirement(data))
        {
            return;
        }

        currentMoney -= data.glimCost;
        foreach(BoatData.RequiredItem requiredItem in data.requiredItems)
        {
            GameUtil.MainInventory.RemoveItem(requiredItem.item, requiredItem.quantity);
        }

        GameUtil.BoatManager.UpgradeBoat();
        UpdateTrackStatus();
        UpdateRequirements();

        _upgradeTrackDisplay.PurchaseCompleted();
    }
}
