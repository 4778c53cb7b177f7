/*
 * Runs the boat's blocker upgrade track: each child piece of a grid selector stands for one entry
 * in the boat manager's blocker upgrade list. The selected entry's item and glim costs and its
 * description are shown, and the next unpurchased entry is bought when the cursor sits on it and
 * the purchase input fires. Focus subscribes the requirements refresh to cursor changes, and
 * losing focus removes it again. A purchase checks money and inventory, then pays, sets a game
 * flag, notifies the boat manager and redraws the track.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class BlockersUpgradeTrack : UIFocusPiece
{
    public GridSelectorPiece _upgradeSelector;
    /// <summary>
    /// Filled once in Init from the selector's grid content in hierarchy order, so piece i stands
    /// for upgrade i.
    /// </summary>
    private List<SelectablePiece> _upgradePieces = new List<SelectablePiece>();
    public Transform _requirementsContainer;
    public RequirementDisplayComponent _requirementsTemplate;

    public TextMeshProUGUI _descriptionText;
    public TextMeshProUGUI _glimCost;
    public ConfigurableInput _purchaseInput;
    public UpgradeTrackDisplay _upgradeTrackDisplay;

    /// <summary>
    /// Index of the first upgrade not yet purchased, found by a linear scan. If every upgrade is
    /// purchased it equals the list count, which no piece index reaches. Example: purchased flags
    /// true, true, false, false give 2.
    /// </summary>
    private int nextUpgradeIndex
    {
        get
        {
            for (int i = 0; i < GameUtil.BoatManager._boatBlockerUpgrades.Count; i++)
            {
                if (!GameUtil.BoatManager._boatBlockerUpgrades[i].purchased)
                    return i;
            }
            return GameUtil.BoatManager._boatBlockerUpgrades.Count;
        }
    }
    private int upgradeCount
    {
        get
        {
            return GameUtil.BoatManager._boatBlockerUpgrades.Count;
        }
    }
    /// <summary>
    /// Reads and writes the shared currency directly, so the deduction in TryPurchase changes the
    /// player's glims at once.
    /// </summary>
    private int currentMoney
    {
        get
        {
            return GameUtil.CurrencyManager.currency;
        }
        set
        {
            GameUtil.CurrencyManager.currency=value;
        }
    }



    protected override void Init()
    {
        base.Init();

        //Gather the selectable pieces on the upgrade track
        _upgradeSelector.EnsureInitialized();
        foreach (Transform piece in _upgradeSelector._gridSettings.content)
        {
            _upgradePieces.Add(piece.GetComponent<SelectablePiece>());
        }

        // A count mismatch only logs an error and does not stop the track; UpdateTrackStatus then
        // stops at the shorter of the two lists.
        if (_upgradePieces.Count != upgradeCount)
        {
            Debug.LogError("Warning not enough UI Pieces for upgrade track!!!");
        }

        //Make sure no pieces are "In Focus" in the beginning
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Normal);
    }
    

    protected override void OnShown()
    {
        base.OnShown();

        _upgradeSelector.Show();
        UpdateTrackStatus();
        ResetSelection();
        UpdateRequirements();


        // While the track is shown but not focused, the selection is drawn in its normal state, so
        // no piece looks hovered until OnFocused.
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Normal);
    }

    protected override void OnFocused()
    {
        base.OnFocused();

        ResetSelection();
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Hovered);
        _upgradeSelector.Focus(activeController);
        UpdateRequirements();
        // Subscribed only while focused and removed in OnFocusLost, so each focus adds one handler
        // and the requirements follow the cursor.
        _upgradeSelector.SelectedPieceChanged += UpdateRequirements;
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        // Only the next unpurchased upgrade can be bought; on any other piece the purchase input
        // does nothing. Either the configured input for the active controller or a left mouse
        // press triggers the attempt.
        if (_upgradeSelector.currentIndex == nextUpgradeIndex)
        {
            if (_purchaseInput.GetInputPositive(activeController) || Input.GetMouseButtonDown(0))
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
        for (int i = 0; i < upgradeCount; i++)
        {
            if (i >= _upgradePieces.Count)
            {
                break;
            }

            // Purchased pieces stay selectable but are marked as used, the next one is selectable,
            // and later ones are disabled.
            if (i < nextUpgradeIndex)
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
        
        // Children are copied to a list first, because detaching them while enumerating the
        // container would change the collection being iterated. Detaching also takes them out of
        // the container at once, since Destroy only takes effect at the end of the frame.
        List<Transform> transformsToDestroy = new List<Transform>();
        //Update Item and Currency Requirements
        foreach (Transform requirement in _requirementsContainer)
        {
            transformsToDestroy.Add(requirement);
        }
        foreach (Transform transform in transformsToDestroy)
        {
            transform.parent = null;
            Destroy(transform.gameObject);
        }
        _glimCost.text = 0.ToString();

        // Past the last upgrade the cost reads 0 and no requirements are listed, while the
        // description keeps its previous text.
        if (_upgradeSelector.currentIndex >= upgradeCount)
            return;
        BoatBlockerUpgradeData upgradeData = GameUtil.BoatManager._boatBlockerUpgrades[_upgradeSelector.currentIndex];
        foreach (ItemStack requirement in upgradeData.GetItemRequirements())
        {
            var instance=Instantiate(_requirementsTemplate, _requirementsContainer);

            // A spirit flower requirement is counted against every inventory item with the spirit
            // flower property, not just the listed item.
            if (requirement.Item.IsProperty(ItemProperty.SPIRIT_FLOWER))
            {
                instance.SetDisplay(requirement.Item, GameUtil.MainInventory.CountItemOfType(GameUtil.MainInventory._spiritFlowerProperty), requirement.Quantity);
            }
            else
            {
                instance.SetDisplay(requirement.Item, GameUtil.MainInventory.GetItemCount(requirement.Item), requirement.Quantity);
            }

            // Forces local z to 0 so the new entry lies in the container's plane.
            Vector3 pos = instance.transform.localPosition;
            pos.z = 0;
            instance.transform.localPosition = pos;
        }
        _glimCost.text = upgradeData.glimCost.ToString();
        // Example: with 50 glims and a cost of 80, the cost turns red.
        _glimCost.color = currentMoney < upgradeData.glimCost ? Color.red : Color.white;

        _descriptionText.text = GameUtil.CylevoTextParser.Parse(upgradeData.description);
    }


    private void ResetSelection()
    {
        _upgradeSelector.Select(0);
        _upgradeSelector.ForceCompleteTransition();
    }

    private void TryPurchase()
    {
        BoatBlockerUpgradeData nextUpgrade = GameUtil.BoatManager._boatBlockerUpgrades[nextUpgradeIndex];
        List<ItemStack> reqs = nextUpgrade.GetItemRequirements();
        //Check if we have necessary Glims and items
        if (currentMoney < nextUpgrade.glimCost)
            return;

        // Like the glim check above, this runs before any payment, so a failed purchase leaves
        // money and inventory untouched.
        if (!GameUtil.MainInventory.MeetInventoryRequirement(nextUpgrade))
            return;


        //Pay
        //deposit glims
        currentMoney -= nextUpgrade.glimCost;

        foreach (var item in reqs)
        {
            if (item.Item.IsProperty(ItemProperty.SPIRIT_FLOWER))
            {
                // Takes the required amount from the spirit flower stacks in inventory order until
                // it is met. Example: needing 5 with stacks of 3 and 4 removes 3, then 2, and
                // stops.
                int targetQuantity =item.Quantity;
                List<ItemStack> flowers=GameUtil.MainInventory.GetItemsOfType(GameUtil.MainInventory._spiritFlowerProperty);
                foreach (var spiritFlower in flowers)
                {
                    int removeQuantity=Mathf.Min(targetQuantity, spiritFlower.Quantity);
                    GameUtil.MainInventory.RemoveItem(spiritFlower.Item, removeQuantity, false);
                    targetQuantity-=removeQuantity;
                    if (targetQuantity==0)
                        break;
                }
            }
            else
            {
                GameUtil.MainInventory.RemoveItem(item.Item, item.Quantity, false);
            }
        }

        // The flag and the boat manager call come before the redraw, so UpdateTrackStatus and
        // UpdateRequirements read nextUpgradeIndex from the updated state.
        GameFlagManager.GetInstance().AddFlag(nextUpgrade.flagToSet);

        GameUtil.BoatManager.UpgradeImprovement();

        //Update the Display
        UpdateTrackStatus();
        UpdateRequirements();
        //Play VFX Sequence of Blocker from depositing items
        _upgradeTrackDisplay.PurchaseCompleted();
    }
    
}
