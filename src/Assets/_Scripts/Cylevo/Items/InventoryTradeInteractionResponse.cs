/*
 * Makes the inventory assigned in the inspector the destination inventory for the base trade
 * response.
 */
using UnityEngine;

public class InventoryTradeInteractionResponse : BaseTradeInteractionResponse
{
    public Inventory _inventory;

    protected override Inventory _destinationInventory => _inventory;
}
