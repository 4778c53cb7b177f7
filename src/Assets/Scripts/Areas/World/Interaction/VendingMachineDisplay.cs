/*
 * Shows a vending machine's items in a selector and sells the selected one; accept tries a
 * purchase and cancel hides the panel. A purchase needs the item's quest to be ACTIVE and the main
 * inventory to hold every ComponentCost requirement. It then takes the cost, gives the item,
 * completes the quest, refreshes the selector and raises ItemPurchased.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VendingMachineDisplay : UIFocusPiece
{
    public SelectorPiece _itemSelector;
    public List<VendingMachineItemStack> _items = new List<VendingMachineItemStack>();
    public InputType _purchaseInput = InputType.ACTION_ACCEPT;
    public InputType _cancelInput = InputType.ACTION_CANCEL;

    public event Action<ItemData> ItemPurchased;

    private ObjectSelectorPiece<VendingMachineItemStack> _castedItemSelector;

    protected override void Init()
    {
        base.Init();
        // _itemSelector must be an ObjectSelectorPiece of VendingMachineItemStack; the show, hide
        // and focus handlers use this cast result without a null check.
        _castedItemSelector = _itemSelector as ObjectSelectorPiece<VendingMachineItemStack>;
    }

    protected override void OnShown()
    {
        base.OnShown();
        _castedItemSelector.Set(_items);
        _castedItemSelector.Show();
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        _castedItemSelector.Hide();
    }

    protected override void OnFocused()
    {
        base.OnFocused();
        _castedItemSelector.Focus(activeController);
    }

    protected override void OnFocusLost()
    {
        base.OnFocusLost();
        _castedItemSelector.UnFocus();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        if (activeController.GetActionStart(_cancelInput))
        {
            // Cancel is checked first, so if both inputs start in the same frame the panel hides
            // and nothing is bought.
            Hide();
        }
        else if (activeController.GetActionStart(_purchaseInput))
        {
            Purchase(_castedItemSelector.selectedObject);
        }
    }

    private bool Purchase(VendingMachineItemStack vendingMachineItem)
    {
        if (vendingMachineItem == null || vendingMachineItem.quest == null || vendingMachineItem.quest.questStatus != QuestStatus.ACTIVE)
        {
            return false;
        }
        ItemData item = vendingMachineItem.itemStack.Item;
        ComponentCost cost = item.GetData<ComponentCost>();
        List<ItemStack> requirements = cost != null ? cost._itemRequirements : new List<ItemStack>();
        // Every requirement is checked before any is removed, so a purchase that fails part way
        // takes nothing.
        foreach (ItemStack requirement in requirements)
        {
            if (GameUtil.MainInventory.GetItemCount(requirement.Item) < requirement.Quantity)
            {
                return false;
            }
        }
        foreach (ItemStack requirement in requirements)
        {
            GameUtil.MainInventory.RemoveItem(requirement.Item, requirement.Quantity);
        }
        // A stack with quantity zero or less still gives one item.
        GameUtil.MainInventory.AddItem(item, Mathf.Max(1, vendingMachineItem.itemStack.Quantity));
        // Completing the quest marks the item sold out, so a second purchase of it fails the
        // ACTIVE check.
        vendingMachineItem.quest.questStatus = QuestStatus.COMPLETE;
        // Sets the list again so the selector can reflect the changed quest status.
        _castedItemSelector.Set(_items);
        ItemPurchased?.Invoke(item);
        return true;
    }
}
