/*
 * Moves items one unit at a time between the trading character's inventory and the other inventory
 * as soon as a stack is selected on the display. Each selection builds a one-item transaction,
 * commits it right away and reports the result through the trade events. Commit and cancel both
 * only close the trade.
 */
using UnityEngine;
using UnityEngine.Events;

public class DirectTradeHandler : TradeHandler
{
    protected override void OnTradeStart()
    {
        currentDisplay.inventory = tradingCharacter._inventory;
        currentDisplay.targetInventory = otherInventory;
        currentDisplay.Show();
        currentDisplay.Focus(tradingCharacter._controller);
    }
    protected override void OnTradeClose()
    {
        currentDisplay.Hide();
    }

    protected override void OnCommit()
    {
        ActionDelegateOverride.Invoke(TradeCommited);
        CloseTrade();
    }

    protected override void OnCancel()
    {
        CloseTrade();
    }

    protected override void OnDisplayItemStackSelected(Inventory inventory, ItemStack stack)
    {

        Inventory.StackTransaction transaction;

        // The direction depends on which inventory the stack was picked from: picking from the
        // character's own inventory gives the item away, and any other inventory takes the item
        // from otherInventory.
        if (inventory == tradingCharacter._inventory)
        {
            transaction = new Inventory.StackTransaction(tradingCharacter._inventory, otherInventory);
        }
        else
        {
            transaction = new Inventory.StackTransaction(otherInventory, tradingCharacter._inventory);
        }
        // One unit per selection, so handing over a stack of 5 takes five selections and five
        // separate transactions.
        transaction.AddPendingItems(stack, 1);
        ActionDelegateOverride.Invoke(ItemsAddedToTransaction, transaction, new ItemStack(stack.Item, 1));
        if(transaction.Commit())
        {
            // DenizenGiveInteractionResponse listens to this event to react to what was given.
            ActionDelegateOverride.Invoke(TransactionSucceeded, transaction);
        }
        else
        {
            ActionDelegateOverride.Invoke(TransactionFailed, transaction);
        }
    }
}
