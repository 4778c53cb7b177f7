/*
 * Shows what the player gets back for tearing down a boat structure, and pays out that refund when
 * the player accepts. Initialize must run first. It looks up the items and glim last spent on the
 * structure, by its scene name. It adds the costs of the structure's visible decorations and
 * builds one requirement row per item. RefundBuilding then pays from those same fields when
 * UpdateDisplay sees the accept input. It also resets the decorations and can fire the mushroom
 * seed refund event. Opened and BuildingRefunded let other code read the display's state.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ConfirmDestroyBuildingDisplay : BaseDisplay<List<ItemStack>>
{
    /// <summary>
    /// Row widgets spawned under _requirementsHolder. Initialize empties this list and destroys the
    /// holder's children before rebuilding, so it never holds rows from an earlier structure.
    /// </summary>
    private List<RequirementDisplayComponent> _requirementDisplays = new List<RequirementDisplayComponent>();
    /// <summary>
    /// The merged refund list: the structure's previous item requirements plus those of every
    /// visible decoration, with at most one entry per item.
    /// </summary>
    private List<ItemStack> _itemRequirements = new List<ItemStack>();
    public GameObject _glimIcon;
    public TMP_Text _glimCostText;
    public RequirementDisplayComponent _requirementDisplayComponentTemplate;
    public Transform _requirementsHolder;
    public GameObject _glimDisplay;
    public GameObject _requirementsDisplay;
    public GameObject _separator;
    public InputPromptControllerPiece inputPromptControllerPiece;
    private List<BoatStructureDecoration> _decorations = new List<BoatStructureDecoration>();
    /// <summary>
    /// Total glim to refund: the structure's previous glim cost plus the glim cost of each visible
    /// decoration, or zero when no data is found.
    /// </summary>
    private int _glimCost;
    private BoatStructure _currentStructure;
    private bool _opened = false;
    public bool Opened
    {
        get { return _opened; }
    }
    private bool _buildingRefunded = false;
    public bool BuildingRefunded
    {
        get { return _buildingRefunded; }
    }
    /// <summary>
    /// Set by Initialize through ShouldRefundMushroom and read only by RefundBuilding.
    /// </summary>
    private bool _refundMushroomSeed = false;
    protected override void OnDisplayOpened()
    {
        base.OnDisplayOpened();
        inputPromptControllerPiece.Focus(tempHackController);

        _opened = true;
    }

    protected override void OnDisplayClosed()
    {
        base.OnDisplayClosed();


        _opened = false;
    }

    protected override void UpdateDisplay(Vector2 inputDirection, InputType input)
    {
        base.UpdateDisplay(inputDirection, input);
        // Accept pays out whatever the last Initialize call computed.
        if (input == InputType.ACTION_ACCEPT) RefundBuilding();
    }

    void RefundBuilding()
    {
        GameUtil.MainInventory.AddItems(_itemRequirements, false);
        foreach (ItemStack itemReq in _itemRequirements)
        {
            GameUtil.ActivityLog.SendItemCollectMessage(itemReq.Item, itemReq.Quantity);
        }


        // Glim is added straight onto the currency total, with no cap or check in this code.
        GameUtil.CurrencyManager.currency += _glimCost;
        if (_decorations.Count > 0)
        {
            // Each counted decoration is hidden and marked as not purchased, so the structure is
            // left without the decorations whose costs were just refunded.
            foreach (BoatStructureDecoration decoration in _decorations)
            {
                decoration._isCurrentlyVisible = false;
                decoration._hasBeenPurchased = false;
                decoration._decoration.SetActive(false);

            }
        }

        // Set only after items, glim and decorations are handled. Initialize resets it to false.
        _buildingRefunded = true;
        if (_refundMushroomSeed) GameUtil.EventManager.FireEvent(GameEventType.REFUND_MUSHROOM_SEED, null);
    }

    public BoatStructure GetCurrentStructure()
    {
        return _currentStructure;
    }

    /// <summary>
    /// Returns true only when all of these hold: the scene is named "Station_Garden",
    /// MUSHROOM_PLANTED is set, MUSHROOM_SPAWN_IN_GARDEN is not set, and a planting spot is growing
    /// a seed whose planting data asset has the mushroom seed name.
    /// </summary>
    public bool ShouldRefundMushroom(Scene scene)
    {
        if ( scene.name.Equals("Station_Garden") && GameFlagManager.GetInstance().HasFlag(GameFlag.MUSHROOM_PLANTED) && !GameFlagManager.GetInstance().HasFlag(GameFlag.MUSHROOM_SPAWN_IN_GARDEN))
        {
            //look in the garden scene and find the planting spot with a mushroom in it
            GameObject[] rootObjects = scene.GetRootGameObjects();
            if (rootObjects == null || rootObjects.Length == 0) return false; //this return is a failsafe where the scene doesn't have root objects set up for some reason. Don't remove.
            // Only the hierarchy under the first root object is searched. Planting spots under any
            // other root object are not found.
            PlantingMinigameGrower[] plantingSpots = rootObjects[0].GetComponentsInChildren<PlantingMinigameGrower>();
            for (int i = 0; i < plantingSpots.Length; i++)
            {
                // Each link is null-checked so that empty planting spots are skipped rather than
                // throwing.
                if (plantingSpots[i].growingSeed != null && plantingSpots[i].growingSeed.plantingData != null && plantingSpots[i].growingSeed.plantingData.name.Equals("GardenSeed_MushroomSeed_Data"))
                {
                    return true;
                }
            }
        }

        return false;
    }
    public void Initialize(BoatStructure structure)
    {
        // Both flags are reset first, so values from a previously shown structure never carry
        // over.
        _refundMushroomSeed = false;

        _buildingRefunded = false;
        _currentStructure = structure;
        DataManager dataManager = GameUtil.DataManager;
        _requirementDisplays.Clear();
        //While there are children in the _requirementsHolder, destroy them
        while (_requirementsHolder.childCount > 0)
        {
            Transform trans = _requirementsHolder.GetChild(0);
            trans.SetParent(null);
            GameObject.Destroy(trans.gameObject);
        }
        //Get the element that corresponds to the boat structure so we can get the past value OR
        //Get the element that corresponds to the boat building, so we can get the past value
        BoatComponentData boatComponentData = dataManager.GetBoatStructureData(structure.gameObject.scene.name);
        if (boatComponentData == null) boatComponentData = dataManager.GetBoatBuildingData(structure.gameObject.scene.name);
        // Worked out now and stored, so that RefundBuilding fires the event only when the garden
        // held a mushroom at the time the dialog was set up.
        _refundMushroomSeed = ShouldRefundMushroom(structure.gameObject.scene);
        _itemRequirements.Clear();
        // Defaults for when neither lookup finds data: no items and zero glim, which hides both
        // sections below.
        _glimCost = 0;
        if (boatComponentData != null)
        {

            _itemRequirements.Clear();

            foreach (ItemStack stack in boatComponentData.GetPreviousItemRequirements())
            {
                // Each requirement is copied into a new ItemStack, and the merge below adds
                // quantities to these copies.
                _itemRequirements.Add(new ItemStack(stack.Item, stack.Quantity));
            }
            _glimCost = boatComponentData.GetPreviousGlimCost();





        }

        // Only decorations flagged as currently visible add to the refund. Hidden ones are ignored
        // both here and in RefundBuilding.
        _decorations = structure._decorations.FindAll(p => p._isCurrentlyVisible);
        if (_decorations.Count > 0)
        {
            foreach (BoatStructureDecoration decoration in _decorations)
            {

                // Merges each decoration requirement into the list by item. For example, previous
                // requirements of 3 Wood with a decoration needing 2 Wood and 1 Rope give 5 Wood
                // and 1 Rope.
                foreach (ItemStack req in decoration.GetItemRequirements())
                {

                    bool found = false;
                    foreach (ItemStack stack in _itemRequirements)
                    {
                        if (req.Item == stack.Item)
                        {
                            stack.Add(req.Quantity);
                            found = true;
                            break;
                        }
                    }
                    if (!found) _itemRequirements.Add(new ItemStack(req.Item, req.Quantity));
                }
                _glimCost += decoration.GetGlimCost();
            }
        }


        // The list was cleared above, so this spawns exactly one row per requirement. Three
        // requirements give three rows.
        if (_requirementDisplays.Count < _itemRequirements.Count)
        {
            int startingCount = _requirementDisplays.Count;
            for (int i = 0; i < _itemRequirements.Count - startingCount; i++)
            {
                RequirementDisplayComponent spawnedComp = GameObject.Instantiate<RequirementDisplayComponent>(_requirementDisplayComponentTemplate, _requirementsHolder);
                _requirementDisplays.Add(spawnedComp);
                // The z position is forced to 0 so that spawned rows sit on the holder's plane.
                spawnedComp.transform.localPosition = new Vector3(spawnedComp.transform.localPosition.x, spawnedComp.transform.localPosition.y, 0);
            }
        }
        // The item section shows only when at least one item will come back.
        if (_itemRequirements.Count <= 0)
        {
            _requirementsDisplay.SetActive(false);
        }
        else
        {
            _requirementsDisplay.SetActive(true);

        }

        _glimCostText.text = _glimCost.ToString();

        // A zero glim refund hides the glim section. Its text is still set to "0" above.
        if (_glimCost == 0)
        {

            _glimDisplay.SetActive(false);
        }
        else
        {
            _glimDisplay.SetActive(true);
        }

        // The separator is needed only when both glim and items are shown. For example, 15 glim
        // with no items shows no separator.
        if (_glimCost > 0 && _itemRequirements.Count > 0)
        {
            _separator.SetActive(true);
        }
        else
        {
            _separator.SetActive(false);

        }
        // Forces the layout of the glim icon's parent to rebuild now, so section sizes match the
        // new visibility and text in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_glimIcon.transform.parent.GetComponent<RectTransform>());

        for (int i = 0; i < _requirementDisplays.Count; i++)
        {
            RequirementDisplayComponent requirementComp = _requirementDisplays[i];

            if (i >= _itemRequirements.Count)
            {
                requirementComp.gameObject.SetActive(false);
            }
            else
            {
                // Each row shows the item, how many the main inventory holds now, and the quantity
                // being refunded.
                requirementComp.SetDisplay(_itemRequirements[i].Item, GameUtil.MainInventory.GetItemCount(_itemRequirements[i].Item), _itemRequirements[i].Quantity);
            }
        }

    }

}
