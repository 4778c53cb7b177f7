/*
 * Exposes a TradeHandler's events as inspector UnityEvents. Subscriptions last only while the
 * component is enabled, and transaction arguments are dropped. _tradeHandler must be assigned
 * before OnEnable, or subscribing fails.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A component that allows certain events to be run on trading events.
/// </summary>
public class TradingEvents : MonoBehaviour
{
    public TradeHandler _tradeHandler;

    [Space(10)]
    public UnityEvent OnTradeStarted;
    public UnityEvent OnTradeEnded;
    public UnityEvent OnTransactionSucceeded;
    public UnityEvent OnTransactionFailed;
    public UnityEvent OnTradeCommited;

    /// <summary>
    /// Subscribes on enable and unsubscribes on disable. This pairing keeps a disabled component
    /// from receiving callbacks and stops repeated enables from adding duplicates.
    /// </summary>
    private void OnEnable()
    {
        _tradeHandler.TradeStarted += TradeStartedCallback;
        _tradeHandler.TradeEnded += TradeEndedCallback;
        _tradeHandler.TransactionSucceeded += TransactionSucceededCallback;
        _tradeHandler.TransactionFailed += TransactionFailedCallback;
        _tradeHandler.TradeCommited += TransactionCommitedCallbak;
    }

    private void OnDisable()
    {
        _tradeHandler.TradeStarted -= TradeStartedCallback;
        _tradeHandler.TradeEnded -= TradeEndedCallback;
        _tradeHandler.TransactionSucceeded -= TransactionSucceededCallback;
        _tradeHandler.TransactionFailed -= TransactionFailedCallback;
        _tradeHandler.TradeCommited -= TransactionCommitedCallbak;
    }

    private void TradeStartedCallback()
    {
        if(OnTradeStarted != null)
            OnTradeStarted.Invoke();
    }

    private void TradeEndedCallback()
    {
        if (OnTradeEnded != null)
            OnTradeEnded.Invoke();
    }

    /// <summary>
    /// The transaction itself is discarded, because the UnityEvent takes no parameters.
    /// </summary>
    private void TransactionSucceededCallback(Inventory.Transaction transaction)
    {
        if (OnTransactionSucceeded != null)
            OnTransactionSucceeded.Invoke();
    }

    private void TransactionFailedCallback(Inventory.Transaction transaction)
    {
        if (OnTransactionFailed != null)
            OnTransactionFailed.Invoke();
    }

    private void TransactionCommitedCallbak()
    {
        if (OnTradeCommited != null)
            OnTradeCommited.Invoke();
    }

    /// <summary>
    /// Called by the editor when the component is added or reset. It picks a TradeHandler on the
    /// same GameObject.
    /// </summary>
    private void Reset()
    {
        _tradeHandler = GetComponent<TradeHandler>();
    }
}
