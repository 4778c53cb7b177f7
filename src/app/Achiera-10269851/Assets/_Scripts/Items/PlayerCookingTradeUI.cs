/*
 * Cooking variant of the simple trade screen, where the player moves ingredients into a target
 * inventory and commits to cook. While shown, it registers a disable filter built from the current
 * target inventory and removes it on hide. Traded items with CookingProperties are recorded by
 * filter property and removed again when returned. UpdateFocused replaces the base input handling:
 * a click selects the clicked piece, back returns an item or closes the screen, move-item trades
 * the selection, and commit plays a sound and commits the trade.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCookingTradeUI : SimplePlayerTradeUI
{
    /// <summary>
    /// One stack per filter property; trading a second item with the same property overwrites the
    /// earlier entry.
    /// </summary>
    private Dictionary<CookingProperty, ItemStack> _propertyLookup = new Dictionary<CookingProperty, ItemStack>();
    private InventoryCanStoreFilter _inventoryCanStoreFilter;

    protected override void OnShown()
    {
        base.OnShown();
        // Rebuilt on every show so the filter refers to the targetInventory current at that
        // moment.
        _inventoryCanStoreFilter = new InventoryCanStoreFilter(targetInventory);
        AddDisableFilter(_inventoryCanStoreFilter);
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        // The same filter instance created in OnShown is removed before the reference is dropped.
        RemoveDisableFilter(_inventoryCanStoreFilter);
        _inventoryCanStoreFilter = null;
    }

    protected override void OnItemTraded(ItemStack item)
    {
        base.OnItemTraded(item);

        // Items without CookingProperties are traded normally but are not recorded.
        CookingProperties properties = item.Item.GetData<CookingProperties>();
        if (properties != null)
        {
            _propertyLookup[properties.GetFilterProperty()] = item;
        }
    }


    protected override void OnItemReturned(ItemStack item)
    {
        base.OnItemReturned(item);

        CookingProperties properties = item.Item.GetData<CookingProperties>();
        if(properties != null)
        {
            // Removes by property, so returning any item with that property clears the entry.
            _propertyLookup.Remove(properties.GetFilterProperty());
        }
    }

    /// <summary>
    /// base.UpdateFocused is not called, so only the inputs handled here act on this screen.
    /// </summary>
    protected override void UpdateFocused()
    {
        bool mouseDown = false;
        if (Input.GetMouseButtonDown(0))
        {
            SelectableObjectPiece<ItemStack> selectable = activeController.GetMousedOverComponent<SelectableObjectPiece<ItemStack>>(_components.mouseRaycaster);
            if (selectable != null)
            {
                // mouseDown is true only when the click landed on a piece whose stack is in the
                // selector.
                mouseDown = _castedItemStackSelector.TrySelectObject(selectable.target);
            }
        }

        if (_controls.back.GetInputPositive(activeController, true))
        {
            if (_tradedItems.Count > 0)
            {
                ItemStack removeStack;
                // Prefers returning the stack in the target inventory that matches the selected
                // item; otherwise returns the last traded stack.
                if (selectedObject != null && (removeStack = targetInventory.GetItemStack(selectedObject.Item)) != null)
                {
                    ActionDelegateOverride.Invoke<Inventory, ItemStack>(TradeItem, targetInventory, removeStack);
                }
                else
                {
                    ActionDelegateOverride.Invoke<Inventory, ItemStack>(TradeItem, targetInventory, _tradedItems[_tradedItems.Count-1]);
                }
            }
            else
            {
                // Back with nothing traded closes the screen.
                Hide();
            }

            // Returning here skips the move and commit checks for this frame.
            return;
        }
        else if (_controls.moveItem.GetInputPositive(activeController, true) || mouseDown)
        {
            // Disabled or missing selections are not traded, though the action sound still plays.
            if (!disabledItems.Contains(selectedObject) && selectedObject != null)
            {
                ActionDelegateOverride.Invoke<Inventory, ItemStack>(TradeItem, inventory, selectedObject);
            }

            AudioManager.PlaySound("UI", "Action");
        }

        // Checked independently of the move input, so both can happen in the same frame.
        if (_controls.commitTrade.GetInputPositive(activeController, true))
        {
            AudioManager.PlaySound("UI", "Cook");
            ActionDelegateOverride.Invoke(TradeCommitted);
        }
    }
}
