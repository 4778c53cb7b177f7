/*
 * Runs a trade that moves one unit from the trading character's inventory into the other inventory
 * and ends after the first successful transfer. On start it subscribes to the display's TradeItem
 * event. It unsubscribes on cancel or after a committed transaction, before closing the trade.
 */
using TMPro;
using UnityEngine;

public class SingleItemTradeHandler : TradeHandler {

    protected override void OnTradeStart() {
        currentDisplay.TradeItem += OnDisplayItemStackSelected;

        currentDisplay.inventory = tradingCharacter._inventory;
        currentDisplay.Show();
        currentDisplay.Focus(tradingCharacter._controller);
    }

    protected override void OnCancel() {
        currentDisplay.TradeItem -= OnDisplayItemStackSelected;
        CloseTrade();
    }

    protected override void OnDisplayItemStackSelected(Inventory inventory, ItemStack stack) {

        // Selections arriving with no trading character, or from another inventory, are ignored.
        if (tradingCharacter != null && inventory == tradingCharacter._inventory) {

            var transaction = new Inventory.StackTransaction(tradingCharacter._inventory, otherInventory);
            transaction.AddPendingItems(stack, 1);

            ActionDelegateOverride.Invoke(ItemsAddedToTransaction, transaction, new ItemStack(stack.Item, 1));

            if (transaction.Commit()) {
                ActionDelegateOverride.Invoke(TransactionSucceeded, transaction);
                ActionDelegateOverride.Invoke(TradeCommited);
                // Unsubscribed before CloseTrade, so no further picks reach this handler.
                currentDisplay.TradeItem -= OnDisplayItemStackSelected;
                CloseTrade();
            }
            else {
                // A failed commit leaves the trade open for another pick.
                ActionDelegateOverride.Invoke(TransactionFailed, transaction);
            }
        }
    }

    protected override void OnTradeClose() {
        currentDisplay.Hide();
    }
}
