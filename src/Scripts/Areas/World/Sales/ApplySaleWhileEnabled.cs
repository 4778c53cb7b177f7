using UnityEngine;

/// <summary>
/// Applies a sale to a PurchaseTradeHandler while the GameObject is enabled.
/// </summary>
public class ApplySaleWhileEnabled : MonoBehaviour
{
	public PurchaseTradeHandler purchaseTradeHandler;
	public PurchaseTradeHandler.Sale sale = new PurchaseTradeHandler.Sale();

	private void OnEnable()
	{
		// The same sale instance is added on enable and removed on disable, so it applies exactly
		// while this is enabled.
		purchaseTradeHandler.AddSale(sale);
	}

	private void OnDisable()
	{
		purchaseTradeHandler.RemoveSale(sale);
	}
}
