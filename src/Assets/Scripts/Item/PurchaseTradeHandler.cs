/*
 * Runs a shop trade where the trading character buys from the other inventory one unit per
 * selection, paying with currency. It registers itself as a price modifier on the display while
 * the trade is open, so prices pass through ModifyPrice, which applies active sales and a global
 * multiplier. When the trade opens and after each purchase, items whose price exceeds the current
 * currency are disabled.
 */
using System.Collections.Generic;
using UnityEngine;

/* PurchaseTradeHandler represent a Trade where one character buys items from another given an inventory.
 */

public class PurchaseTradeHandler : TradeHandler, ITradePriceModifier
{
    [System.Serializable]
    public class Sale
    {
        public BaseItemFilter affectedItemFilter;
        public int flatReduction = 0;
        public float multiplier = 1f;
    }

    public float _priceMultiplier = 1f;
    private List<Sale> _activeSales = new List<Sale>();

    public void AddSale(Sale sale)
    {
        _activeSales.Add(sale);
        // On an open display the modifier is removed and added again once the sale list has
        // changed.
        if (currentDisplay != null)
        {
            currentDisplay.RemovePriceModifier(this);
            currentDisplay.AddPriceModifier(this);
        }
    }

    public void RemoveSale(Sale sale)
    {
        _activeSales.Remove(sale);
        if (currentDisplay != null)
        {
            currentDisplay.RemovePriceModifier(this);
            currentDisplay.AddPriceModifier(this);
        }
    }

    protected override void OnTradeStart()
    {
        currentDisplay.AddPriceModifier(this);
        currentDisplay.inventory = otherInventory; //shop items!
        currentDisplay.Show();
        // Input focus goes to the trading character's controller.
        currentDisplay.Focus(tradingCharacter._controller);
        UpdateAffordableItems();
    }

    protected override void OnTradeClose()
    {
        currentDisplay.Hide();
        currentDisplay.RemovePriceModifier(this);
    }

    protected override void OnCancel()
    {
        CloseTrade();
    }

    protected override void OnCommit()
    {
        TradeCommited?.Invoke();
    }

    protected override void OnDisplayItemStackSelected(Inventory inventory, ItemStack stack)
    {
        // Selections in the buyer's own inventory are ignored.
        if (inventory == otherInventory)    //only accept item purchase for the other inventory
        {
            Inventory.StackTransaction transaction = new Inventory.StackTransaction(otherInventory, tradingCharacter._inventory);
            transaction.AddPendingItems(stack, 1);

            ItemsAddedToTransaction?.Invoke(transaction, new ItemStack(stack.Item, 1));

            // The price is the transaction's glim total passed through this handler as modifier.
            int price = transaction.GetTotalGlimValue(this);
            int pocket = GameUtil.CurrencyManager.currency;

            if (price <= pocket)
            {
                if (transaction.IsValid())
                {
                    // Currency is taken only once the transaction is both affordable and valid,
                    // just before it commits.
                    GameUtil.CurrencyManager.currency -= price;
                    AudioManager.PlaySound("UI", "Transaction");
                    transaction.Commit();
                    GameUtil.EventManager.FireEvent(GameEventType.ITEMS_BOUGHT, new CraftItemsGameEventParams(tradingCharacter, stack.Item, 1));
                    TransactionSucceeded?.Invoke(transaction);
                    UpdateAffordableItems();
                    return;
                }
                else
                {
                    TransactionFailed?.Invoke(transaction);
                    return;
                }
            }
            else
            {
                TransactionFailed?.Invoke(transaction);
                return;
            }
        }
    }

    private void UpdateAffordableItems()
    {
        currentDisplay.EnableAll();
        foreach (var item in currentDisplay.inventory.GetItems())
        {
            // Compares the modified price of a single unit, so a stack is disabled when one unit
            // is unaffordable.
            if (ModifyPrice(item.Item, item.Item.glimValue) > GameUtil.CurrencyManager.currency)
                currentDisplay.DisableOption(item);
        }
    }

    public void SetPriceMultiplier(float multiplier)
    {
        _priceMultiplier = multiplier;
    }

    public int ModifyPrice(ItemData item, int originalPrice)
    {
        int flatReduction = 0;
        float multipliers = 1f;
        foreach(var sale in _activeSales)
        {
            // A sale without a filter applies to every item.
            if (sale.affectedItemFilter == null || sale.affectedItemFilter.Pass(new ItemStack(item, 1)))
            {
                flatReduction += sale.flatReduction;
                multipliers *= sale.multiplier;
            }
        }
        multipliers *= _priceMultiplier;
        // Flat reductions come off before the multipliers and the result rounds up: price 100, a
        // sale of 10 off and 0.5, and a global 1.2 give ceil(0.6 * 90) = 54.
        return Mathf.CeilToInt(multipliers * (originalPrice - flatReduction));
    }
}
