/*
 * Runs the blueprint upgrade track: each child piece of a grid selector stands for one entry of
 * the boat manager's blueprint upgrades. The selected entry shows the boat components it unlocks,
 * its item requirements and its glim cost. The boat manager supplies the index of the next
 * upgrade, and only that piece accepts a purchase. Focus subscribes the display refresh to cursor
 * changes and removes it when focus leaves, also clearing the component displays. A purchase
 * checks glims and items, pays both, advances the boat manager and redraws the track.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;


public class BlueprintsUpgradeTrack : UIFocusPiece
{
    public GridSelectorPiece _upgradeSelector;
    private List<SelectablePiece> _upgradePieces = new List<SelectablePiece>();
    public Transform _requirementsContainer;
    public RequirementDisplayComponent _requirementsTemplate;

    public Transform _boatComponentContainer;
    public BoatElementDisplayComponent _componentTemplate;

    public TextMeshProUGUI _descriptionText;
    public TextMeshProUGUI _glimCost;
    public ConfigurableInput _purchaseInput;
    public UpgradeTrackDisplay _upgradeTrackDisplay;

    /// <summary>
    /// Taken from the boat manager rather than counted here, so it moves only when the manager
    /// advances it.
    /// </summary>
    private int nextUpgradeIndex
    {
        get
        {
            return GameUtil.BoatManager.blueprintUpgradeIndex;
        }
    }
    private int upgradeCount
    {
        get
        {
            return GameUtil.BoatManager.blueprintUpgrades.Count;
        }
    }
    private int currentMoney
    {
        get
        {
            return GameUtil.CurrencyManager.currency;
        }
        set
        {
            GameUtil.CurrencyManager.currency = value;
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

        // Pieces are gathered in hierarchy order, so piece i stands for upgrade i. A count
        // mismatch only logs an error, and UpdateTrackStatus then stops at the shorter list.
        if(_upgradePieces.Count != upgradeCount)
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


        // Drawn normal until focused, so no piece looks hovered while the track is only shown.
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Normal);
    }

    protected override void OnFocused()
    {
        base.OnFocused();

        ResetSelection();
        _upgradeSelector.selectedPiece.SetState(SelectablePiece.SelectionState.Hovered);
        _upgradeSelector.Focus(activeController);
        UpdateRequirements();
        // Paired with the removal in OnFocusLost, so only one handler is attached per focus.
        _upgradeSelector.SelectedPieceChanged += UpdateRequirements;
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();

        // A purchase is accepted only with the cursor on the next upgrade, from the configured
        // input or a left mouse press.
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

        // Removes the spawned component displays when focus leaves; the requirement entries stay
        // until the next refresh.
        List<Transform> transformsToDestroy = new List<Transform>();
        //Destroy the displays of the upgrades that are being shown
        foreach (Transform boatTransform in _boatComponentContainer)
        {
            transformsToDestroy.Add(boatTransform);
        }
        foreach (Transform transform in transformsToDestroy)
        {
            transform.parent = null;
            Destroy(transform.gameObject);
        }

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

            // Bought pieces are selectable and marked used, the next is selectable, and later ones
            // are disabled. Example: index 2 of 5 marks 0 and 1 used, enables 2 and disables 3 and
            // 4.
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
        
        // Copying the children to a list first avoids changing the container while enumerating it.
        // Detaching removes them at once, because Destroy takes effect only at the end of the
        // frame.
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
        // The list is reused for the component displays; without clearing it, the requirement
        // children just destroyed would be handled again.
        transformsToDestroy.Clear();
        //Destroy the displays of the upgrades that are being shown
        foreach (Transform boatTransform in _boatComponentContainer)
        {
            transformsToDestroy.Add(boatTransform);
        }
        foreach (Transform transform in transformsToDestroy)
        {
            transform.parent = null;
            Destroy(transform.gameObject);
        }

        _glimCost.text = 0.ToString();

        // Past the last upgrade, only the 0 cost remains and both containers stay empty.
        if (_upgradeSelector.currentIndex >= upgradeCount)
            return;
        BlueprintUpgradeData upgradeData = GameUtil.BoatManager.blueprintUpgrades[_upgradeSelector.currentIndex];
        foreach (BoatComponentData boatUpgrade in upgradeData.buildings)
        {
            var instance = Instantiate(_componentTemplate, _boatComponentContainer);

            //Spawn Instance
            instance._sprite.sprite = boatUpgrade._componentSprite;
            instance._text.text = boatUpgrade._componentNameLOC;
            // The first conditional name whose condition holds replaces the default name, and
            // later ones are not checked.
            foreach (var condLocString in boatUpgrade._conditionalBoatNames)
            {
                if(condLocString.condition.Evaluate())
                {
                    instance._text.text = condLocString.locString;
                    break;
                }
            }
            

            // Local z is forced to 0 so the new entry lies flat in its container.
            Vector3 pos = instance.transform.localPosition;
            pos.z = 0;
            instance.transform.localPosition = pos;
        }


        foreach (var requirement in upgradeData.requirements)
        {
            var instance=Instantiate(_requirementsTemplate, _requirementsContainer);

            // Shows the owned count against the required quantity, using the plain item count.
            instance.SetDisplay(requirement.item, GameUtil.MainInventory.GetItemCount(requirement.item), requirement.quantity);

            Vector3 pos = instance.transform.localPosition;
            pos.z = 0;
            instance.transform.localPosition = pos;
        }
        _glimCost.text = upgradeData.glimCost.ToString();
        // Red when the player's glims are below the cost.
        _glimCost.color = currentMoney < upgradeData.glimCost ? Color.red : Color.white;

        _descriptionText.text = "";
    }


    private void ResetSelection()
    {
        _upgradeSelector.Select(0);
        _upgradeSelector.ForceCompleteTransition();
    }

    private void TryPurchase()
    {
        // Fetched from the boat manager rather than indexed here. Glims and items are both checked
        // before anything is paid, so a failed check changes nothing.
        BlueprintUpgradeData nextUpgrade = GameUtil.BoatManager.GetNextBlueprintUpgrade();
        //Check if we have necessary Glims and items
        if (currentMoney < nextUpgrade.glimCost)
            return;

        if (!GameUtil.MainInventory.MeetInventoryRequirement(nextUpgrade))
            return;


        //Pay
        //deposit glims
        currentMoney -= nextUpgrade.glimCost;

        // Each listed item is removed in its full required quantity.
        foreach (var item in nextUpgrade.requirements)
        {
            GameUtil.MainInventory.RemoveItem(item.item, item.quantity, false);
        }

        // The boat manager is advanced before the redraw, so the track reads the new upgrade
        // index.
        GameUtil.BoatManager.UpgradeBlueprints();

        //Update the Display
        UpdateTrackStatus();
        UpdateRequirements();
        //Play VFX Sequence from depositing items
        _upgradeTrackDisplay.PurchaseCompleted();
    }

}
