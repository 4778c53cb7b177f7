using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Branches off of InteractionResponseEvents, but provides additional callbacks. This alows the invoking of
/// UnityEvents on a particular trading result. This is now obsolete and should be replaced in favor of the new TradingEvents script.
/// </summary>
[System.Obsolete("This component is deprecated. Use TradingEvents instead.")]
public class TradeInteractionResponseEvents : MonoBehaviour
{
	public BaseTradeInteractionResponse _tradeInteractionResponse;

	public UnityEvent TradeSucceeded;
	public UnityEvent TradeCancelled;
	public UnityEvent TradeFailed;

	void OnEnable()
	{
		// This logs on every enable, with the GameObject as context so the console points at it.
		Debug.LogError("TradeInteractionResponseEvents is deprecated. Please use TradingEvents instead.", gameObject);
	}
}
