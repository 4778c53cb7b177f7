/*
 * Base for components that open a trading UI between a character and another inventory. BeginTrade
 * picks one of the character's trade displays by _uiType, applies filters, hooks the display's
 * cancel, commit and item events to virtual callbacks, then calls OnTradeStart and raises
 * TradeStarted. CloseTrade reverses this in the opposite order. Subclasses implement the start and
 * close hooks and raise the transaction events. Every TransactionSucceeded is pushed onto a
 * bounded history that Undo pops. The running flag keeps a second BeginTrade from stacking on an
 * open trade.
 */
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public abstract class TradeHandler : MonoBehaviour
{
    #region Editor variables
    
    /// <summary>
    /// Selects which display field on the Character BeginTrade uses. Any unlisted value falls back
    /// to the simple trade display.
    /// </summary>
    public enum UIType
    {
        SimpleTrade,
        Cooking,
        BuySell,
        SimpleQuantityTrade,
        SimpleTradeSmall,
        SimpleQuantityTradeSmall
    }

    public UIType _uiType;

    /// <summary>
    /// Each override flag pairs with a localized text. SetPrompts applies the text only when its
    /// flag is set.
    /// </summary>
    public bool overrideTradePrompt;
    [HideInInspector]
    public string overrideTradeText;
    public LocalizedString locOverrideTradeText;

    public bool overrideCommitPrompt;
    [HideInInspector]
    public string overrideCommitText;
    public LocalizedString locOverrideCommitText;

    public bool overrideTargetWindowTitle;
    [HideInInspector]
    public string overrideTargetWindowTitleText;
    public LocalizedString locOverrideTargetWindowTitleText;

    public bool overrideCategoryTitle;
    public LocalizedString locOverrideCategoryTitleText;
    #endregion

    #region Public variables
    /// <summary>
    /// Added to the display when each trade begins. CloseTrade clears all filters from the display,
    /// including ones added later through AddFilter.
    /// </summary>
    public List<BaseItemFilter> _filters = new List<BaseItemFilter>();

    //Events that inheriting trade handlers can trigger.
    public ActionDelegate<System.Action> TradeStarted = new ActionDelegate<System.Action>();
    /// <summary>
    /// TradeStarted and TradeEnded are raised here. The commit and transaction events are left for
    /// subclasses to raise.
    /// </summary>
    public ActionDelegate<System.Action> TradeEnded = new ActionDelegate<System.Action>();
    public ActionDelegate<System.Action> TradeCommited = new ActionDelegate<System.Action>();
    public ActionDelegate<System.Action<Inventory.Transaction>> TransactionSucceeded = new ActionDelegate<System.Action<Inventory.Transaction>>();
    public ActionDelegate<System.Action<Inventory.Transaction>> TransactionFailed = new ActionDelegate<System.Action<Inventory.Transaction>>();
    public ActionDelegate<System.Action<Inventory.Transaction, ItemStack>> ItemsAddedToTransaction = new ActionDelegate<System.Action<Inventory.Transaction, ItemStack>>();
    public ActionDelegate<System.Action<Inventory.Transaction, ItemStack>> ItemsRemovedFromTransaction = new ActionDelegate<System.Action<Inventory.Transaction, ItemStack>>();
    #endregion

    #region Protected variables
    /// <summary>
    /// Passed to the DropoutStack that backs Undo.
    /// </summary>
    public static readonly int transactionHistorySize = 10;

    /// <summary>
    /// True from BeginTrade until CloseTrade. It guards both against double entry.
    /// </summary>
    public bool running { get; private set; }
    protected DropoutStack<Inventory.Transaction> transactionHistory { get; private set; }
    protected Character tradingCharacter { get; private set; }
    protected Inventory otherInventory { get; set; }
    protected BasePlayerTradeUI currentDisplay { get; private set; }
    #endregion

    #region Unity callbacks
    /// <summary>
    /// Subscribing here records every TransactionSucceeded raised over the component's life, so
    /// Undo works without subclasses pushing history themselves.
    /// </summary>
    private void Awake()
    {
        //Subscribe to events to save transactions. 
        transactionHistory = new DropoutStack<Inventory.Transaction>(transactionHistorySize);
        TransactionSucceeded += OnSelfTransactionSucceededCallback;
    }
    #endregion

    #region Public functions
    /// <summary>
    /// Open up a trading menu.
    /// </summary>
    /// <param name="character"></param>
    /// <param name="otherInventory"></param>
    public void BeginTrade(Character character, Inventory otherInventory)
    {
        // A trade is already open, so this call is ignored rather than replacing the display or
        // inventory.
        if(running)
            return;

        switch (_uiType)
        {
            case UIType.SimpleTrade:
                currentDisplay = character._simpleTradeDisplay;
                break;
            case UIType.SimpleQuantityTrade:
                currentDisplay = character._simpleTradeDisplayQuantity;
                break;
            case UIType.Cooking:
                currentDisplay = character._cookingTradeDisplay;
                break;
            case UIType.BuySell:
                currentDisplay = character._buySellDisplay;
                break;
            case UIType.SimpleTradeSmall:
                currentDisplay = character._simpleTradeDisplaySmall;
                break;
            case UIType.SimpleQuantityTradeSmall:
                currentDisplay = character._simpleTradeDisplayQuantitySmall;
                break;
            default: currentDisplay = character._simpleTradeDisplay; break;
        }

        // The character lacks the chosen display. CloseTrade returns at once because running is
        // still false, so nothing is set up.
        if(currentDisplay == null)
        {
            CloseTrade();
            return;
        }

        // Inspector filters go on first, then the subclass hook can add its own.
        foreach(BaseItemFilter filter in _filters)
            currentDisplay.AddFilter(filter);
        AddAdditionalFilter(currentDisplay);

        tradingCharacter = character;
        this.otherInventory = otherInventory;

        // Running is set before the display events are subscribed, so a callback fired during
        // start sees an active trade.
        running = true;
        currentDisplay.PieceHidden += OnCancel;
        currentDisplay.TradeCommitted += OnCommit;
        currentDisplay.TradeItem += OnDisplayItemStackSelected;

        // The subclass's OnTradeStart runs before external TradeStarted listeners.
        OnTradeStart();
        ActionDelegateOverride.Invoke(TradeStarted);
        // Prompt overrides are applied only to a display that is already visible.
        if(currentDisplay.visible)
            SetPrompts();
    }

    protected virtual void AddAdditionalFilter(BasePlayerInventoryDisplay display)
    {
        return;
    }

    /// <summary>
    /// Simulates a player cancelling the current trade.
    /// </summary>
    public void CancelTrade()
    {
        // With no open trade there is no display to react, so nothing happens.
        if (!running)
            return;

        OnCancel();
    }

    /// <summary>
    /// Undoes the last performed transaction.
    /// </summary>
    /// <returns>Returns false if there is no transaction to undo or if the transaction reversal failed.</returns>
    public bool Undo()
    {
        // Returns false on empty history. Popping removes the transaction even if committing its
        // reverse fails, so a failed undo is not retried.
        if (transactionHistory.IsEmpty())
            return false;

        return transactionHistory.Pop().reverse.Commit();
    }

    /// <summary>
    /// Change the non-player inventory used by the current trade.
    /// </summary>
    /// <param name="newInventory"></param>
    public void ChangeOtherInventory(Inventory newInventory)
    {
        Inventory oldInventory = otherInventory;
        if (newInventory == oldInventory)
            return;

        otherInventory = newInventory;
        // Needs a running trade, since currentDisplay is null outside one.
        currentDisplay.targetInventory = newInventory;

        // Not called when the inventory is unchanged.
        OnOtherInventoryChanged(oldInventory, newInventory);
    }

    /// <summary>
    /// End the currently running trading session.
    /// </summary>
    protected void CloseTrade()
    {
        if (!running)
            return;

        // Cleared first, so any CloseTrade reached again from a callback below returns
        // immediately.
        running = false;
        currentDisplay.PieceHidden -= OnCancel;
        currentDisplay.TradeCommitted -= OnCommit;
        currentDisplay.TradeItem -= OnDisplayItemStackSelected;

        // The close hook and TradeEnded listeners run while currentDisplay, tradingCharacter and
        // otherInventory are still set. They are nulled only afterwards.
        OnTradeClose();
        ActionDelegateOverride.Invoke(TradeEnded);

        currentDisplay.ClearFilters();
        currentDisplay.ClearDisableFilters();
        currentDisplay = null;

        tradingCharacter = null;
        otherInventory = null;
    }
    #endregion

    #region Abstract functions
    protected abstract void OnTradeStart();

    protected abstract void OnTradeClose();

    protected virtual void OnOtherInventoryChanged(Inventory oldInventory, Inventory newInventory)
    {
    }
    #endregion

    #region Event callbacks
    /// <summary>
    /// The base does nothing. CancelTrade and a hidden display end the trade only if a subclass
    /// override calls CloseTrade.
    /// </summary>
    protected virtual void OnCancel()
    {
    }

    protected virtual void OnCommit()
    {
    }

    protected virtual void OnDisplayItemStackSelected(Inventory inventory, ItemStack stack)
    {
    }

    private void OnSelfTransactionSucceededCallback(Inventory.Transaction transaction)
    {
        transactionHistory.Push(transaction);
    }
    #endregion

    #region UI Function Wrappers
    /// <summary>
    /// These filter wrappers do nothing when no trade is open.
    /// </summary>
    public void AddFilter(IFilterer<ItemStack> filter)
    {
        if (currentDisplay != null)
            currentDisplay.AddFilter(filter);
    }

    public void RemoveFilter(IFilterer<ItemStack> filter)
    {
        if (currentDisplay != null)
            currentDisplay.RemoveFilter(filter);
    }

    public void AddDisableFilter(IFilterer<ItemStack> filter)
    {
        if (currentDisplay != null)
            currentDisplay.AddDisableFilter(filter);
    }

    public void RemoveDisableFilter(IFilterer<ItemStack> filter)
    {
        if (currentDisplay != null)
            currentDisplay.RemoveDisableFilter(filter);
    }

    public void RefreshDisableFilters()
    {
        if (currentDisplay != null)
            currentDisplay.RefreshDisableFilters();
    }

    /// <summary>
    /// Unlike the filter wrappers, these text overrides dereference currentDisplay directly, so
    /// call them only during a running trade.
    /// </summary>
    public void OverrideCommitText(string text)
    {
        currentDisplay.OverrideCommitText(text);
    }

    public void OverrideTradeText(string text)
    {
        currentDisplay.OverrideTradeText(text);
    }

    public void OverrideTargetWindowTitle(string text)
    {
        currentDisplay.OverrideTargetWindowTitle(text);
    }

    public void OverrideCategoryTitle(string text)
    {
        currentDisplay.OverrideCategoryTitle(text);
    }

    public void SetPrompts()
    {
        if(overrideCommitPrompt)
            OverrideCommitText(locOverrideCommitText);
        
        if (overrideTradePrompt)
            OverrideTradeText(locOverrideTradeText);
        
        if (overrideTargetWindowTitle)
            OverrideTargetWindowTitle(locOverrideTargetWindowTitleText);
        
        if (overrideCategoryTitle)
            OverrideCategoryTitle(locOverrideCategoryTitleText);
    }
    #endregion
}
