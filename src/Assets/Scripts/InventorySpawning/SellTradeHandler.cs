/*
 * Runs a sell trade in which each selection moves one unit from the trading character's inventory
 * into the other inventory and pays the player. While the trade is open, the handler registers
 * itself with the display as a price modifier, so the displayed prices and the credited amount
 * both pass through ModifyPrice. Commit only signals the commit, and cancel closes the trade.
 */
using UnityEngine;

public class SellTradeHandler : TradeHandler, ITradePriceModifier
{
    public float _priceMultiplier = 1f;

    private CanBeSoldFilter _canBeSoldFilter = new CanBeSoldFilter();

    protected override void OnTradeStart()
    {
        currentDisplay.AddPriceModifier(this);
        currentDisplay.inventory = tradingCharacter._inventory;
        currentDisplay.Show();
        currentDisplay.Focus(tradingCharacter._controller);
    }

    protected override void OnTradeClose()
    {
        currentDisplay.Hide();
        // Removed on close so the multiplier does not affect later displays.
        currentDisplay.RemovePriceModifier(this);
    }

    protected override void OnCancel()
    {
        CloseTrade();
    }

    protected override void OnCommit()
    {
        ActionDelegateOverride.Invoke(TradeCommited);
    }

    protected override void OnDisplayItemStackSelected(Inventory inventory, ItemStack stack)
    {
        // Stacks picked from any other inventory are ignored.
        if(inventory == tradingCharacter._inventory)
        {
            var transaction = new Inventory.StackTransaction(tradingCharacter._inventory, otherInventory);
            transaction.AddPendingItems(stack, 1);
            ActionDelegateOverride.Invoke(ItemsAddedToTransaction, transaction, new ItemStack(stack.Item, 1));

            if(transaction.Commit())
            {
                // Currency rises only after a successful commit, by the transaction's value
                // computed with this modifier.
                GameUtil.CurrencyManager.currency += transaction.GetCommitedGlimValue(this);
                AudioManager.PlaySound("UI", "Transaction");
                GameUtil.EventManager.FireEvent(GameEventType.ITEMS_SOLD, new CraftItemsGameEventParams(tradingCharacter, stack.Item, 1));
                ActionDelegateOverride.Invoke(TransactionSucceeded, transaction);
            }
            else
            {
                ActionDelegateOverride.Invoke(TransactionFailed, transaction);
            }
        }
    }

    protected override void AddAdditionalFilter(BasePlayerInventoryDisplay display)
    {
        display.AddFilter(_canBeSoldFilter);
    }

    #region ITradePriceModifier
    public int ModifyPrice(ItemData item, int originalPrice)
    {
        // Rounds up: a multiplier of 0.5 on a price of 7 gives 3.5, which becomes 4.
        return Mathf.CeilToInt(_priceMultiplier * originalPrice);
    }
    #endregion
}
