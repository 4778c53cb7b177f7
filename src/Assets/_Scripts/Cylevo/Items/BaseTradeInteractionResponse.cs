/*
 * Runs a trade through a TradeHandler as an interaction. Starting the interaction subscribes to
 * TradeEnded and begins a trade into _destinationInventory, and the end of the trade ends the
 * interaction. Ending the interaction first cancels a trade that is still running.
 */
using UnityEngine;

public abstract class BaseTradeInteractionResponse : InteractionResponse
{
    public TradeHandler _tradeHandler;

    protected abstract Inventory _destinationInventory { get; }

    protected virtual void Awake()
    {
        if (_tradeHandler == null)
        {
            _tradeHandler = GetComponent<TradeHandler>();
        }
    }

    protected override void OnInteractionStart()
    {
        _tradeHandler.TradeEnded += OnTradeEndedCallback;
        _tradeHandler.BeginTrade(interactingCharacter, _destinationInventory);
        // When the trade did not stay running, the callback is called directly so the interaction
        // does not stay open.
        if (!_tradeHandler.running)
        {
            OnTradeEndedCallback();
        }
    }

    protected override void OnInteractionEnd()
    {
        // Unsubscribes before cancelling, so CancelTrade cannot re-enter the callback through
        // TradeEnded.
        _tradeHandler.TradeEnded -= OnTradeEndedCallback;
        if (_tradeHandler.running)
        {
            _tradeHandler.CancelTrade();
        }
    }

    protected virtual void OnTradeEndedCallback()
    {
        _tradeHandler.TradeEnded -= OnTradeEndedCallback;
        // Only ends an interaction that is still running.
        if (running)
        {
            InteractEnd();
        }
    }
}
