/*
 * Shows the item-cost requirements of whichever VendingMachineItemStack is selected in a linked
 * selector. Init casts the serialized selector to its generic type, OnShown subscribes to
 * selection changes and draws immediately, and OnHidden unsubscribes. UpdateDisplay first hides
 * every row. Then, for an item whose quest is at least DISCOVERED, it reads the first
 * ComponentCost in the item's AdditionalData and fills one pooled RequirementDisplayComponent per
 * required stack, showing the amount held against the amount required. OnValidate rejects a
 * selector of the wrong type in the editor.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class VendingMachineItemRequirementsPiece : UIPiece
{
    public SelectorPiece _vendingMachineItemSelector;

    public RequirementDisplayComponent _requirementDisplayComponentTemplate;
    public Transform _requirementsHolder;
    public TextMeshProUGUI _noRequirements;

    public LocalizedString _noItemRequirements;
    /// <summary>
    /// Pool of row widgets. It grows on demand and is never shrunk; rows beyond the current
    /// requirement count stay hidden.
    /// </summary>
    private List<RequirementDisplayComponent> _requirementDisplays = new List<RequirementDisplayComponent>();

    protected ObjectSelectorPiece<VendingMachineItemStack> _castedItemStackSelector;

    protected override void Init()
    {
        base.Init();
        // The `as` cast yields null for a selector of another type; OnValidate clears such a
        // reference in the editor.
        _castedItemStackSelector = _vendingMachineItemSelector as ObjectSelectorPiece<VendingMachineItemStack>;
    }

    protected override void OnShown()
    {
        base.OnShown();
        // Subscribing only while shown, and unsubscribing in OnHidden, keeps a hidden piece from
        // redrawing on selection changes.
        _castedItemStackSelector.SelectedObjectChanged += OnSelectionChanged;
        UpdateDisplay(_castedItemStackSelector.selectedObject);
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        _castedItemStackSelector.SelectedObjectChanged -= OnSelectionChanged;
    }

    private void OnSelectionChanged()
    {
        UpdateDisplay(_castedItemStackSelector.selectedObject);
    }

    protected virtual void UpdateDisplay(VendingMachineItemStack vendingMachineItem)
    {
        if (vendingMachineItem == null)
        {
            _noRequirements.text = "";
            for (int k = 0; k < _requirementDisplays.Count; k++)
            {
                _requirementDisplays[k].gameObject.SetActive(false);
            }
        }
        else
        {
            _noRequirements.text = "";
            for (int k = 0; k < _requirementDisplays.Count; k++)
            {
                _requirementDisplays[k].gameObject.SetActive(false);
            }
            // Relies on the QuestStatus ordering. Items below DISCOVERED get no rows and no "no
            // requirements" text, and the holder is not deactivated by this method.
            if (vendingMachineItem.quest.questStatus >= QuestStatus.DISCOVERED)
            {
                for (int k = 0; k < _requirementDisplays.Count; k++)
                {
                    _requirementDisplays[k].gameObject.SetActive(false);
                }

                _requirementsHolder.gameObject.SetActive(true);
                List<ItemStack> thing = null;
                
                // Only the first ComponentCost entry is used. Its requirements are copied into a
                // new list.
                foreach (var ai in vendingMachineItem.itemStack.Item.AdditionalData)
                {
                    ComponentCost u = ai as ComponentCost;
                    if(u != null)
                    {
                        thing = new List<ItemStack>(u._itemRequirements);

                        break;
                    }
                }

                // An item with no ComponentCost, or with an empty one, counts as zero requirements
                // and shows the localized message.
                int totalRequirements = thing != null ? thing.Count : 0;
                
                if (totalRequirements == 0)
                {
                    _noRequirements.text = _noItemRequirements;
                }
                else
                {
                    _noRequirements.text = "";
                }

                // For example, with 2 rows pooled and 5 needed, 3 new rows are instantiated under
                // the holder.
                if (_requirementDisplays.Count < totalRequirements)
                {
                    int previousRequirementCount = _requirementDisplays.Count;
                    for (int k = 0; k < totalRequirements - previousRequirementCount; k++)
                    {
                        RequirementDisplayComponent requirementDisplay = Instantiate(_requirementDisplayComponentTemplate, _requirementsHolder);
                        _requirementDisplays.Add(requirementDisplay);
                        // Resets the local z of each new row to 0 and keeps the template's x and
                        // y.
                        requirementDisplay.transform.localPosition = new Vector3(requirementDisplay.transform.localPosition.x, requirementDisplay.transform.localPosition.y, 0);
                    }
                }

                for (int k = 0; k < totalRequirements; k++)
                {
                    RequirementDisplayComponent currentDisplay = _requirementDisplays[k];
                    currentDisplay.gameObject.SetActive(true);
                    // The held count comes from the main inventory, so the display is only as
                    // current as the last selection change or show.
                    currentDisplay.SetDisplay(thing[k].Item, GameUtil.MainInventory.GetItemCount(thing[k].Item), thing[k].Quantity);
                }

                for (int k = 0; k < totalRequirements; k++)
                {
                    _requirementDisplays[k].gameObject.SetActive(true);
                }
            }
        }
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        // Editor-time guard: a selector of any other type is cleared and an error is logged.
        if (_vendingMachineItemSelector != null && !(_vendingMachineItemSelector is ObjectSelectorPiece<VendingMachineItemStack>))
        {
            _vendingMachineItemSelector = null;
            Debug.LogError("objectSelector must be of type ObjectSelectorPiece<VendingMachineItemStack>");
            return;
        }
    }
}
