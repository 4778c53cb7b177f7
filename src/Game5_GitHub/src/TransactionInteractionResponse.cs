/*
 * An interaction response that captures the interacting character's inventory and controller on
 * start. It also instantiates one inventory display under itself on Awake.
 */
using UnityEngine;

public class TransactionInteractionResponse : InteractionResponse
{
    public InventoryItemComponent _inventoryItemDisplayTemplate;
    public BaseInventoryDisplay _inventoryDisplayTemplate;
    public TransactionType _transactionType;

    private Inventory _primaryInventory;
    private Inventory _otherInventory;
    private BaseInventoryDisplay _mainDisplay;
    private BaseController _controller;

    protected override void OnInteractionStart()
    {
        _primaryInventory = interactingCharacter._inventory;
        _controller = interactingCharacter._controller;
    }

    protected override void OnInteractionEnd()
    {
    }

    private void Awake()
    {
        _mainDisplay = Instantiate(_inventoryDisplayTemplate, this.transform);
    }

    /// <summary>
    /// The values are bit flags: DONATE is 1 and RECEIVE is 16, so DONATE_AND_RECEIVE is 17. BUY is
    /// 256 and SELL is 4096, so BUY_AND_SELL is 4352.
    /// </summary>
    public enum TransactionType
    {
        DONATE = 1,
        RECEIVE = 1 << 4,
        DONATE_AND_RECEIVE = (1 << 0) | (1 << 4),
        BUY = 1 << 8,
        SELL = 1 << 12,
        BUY_AND_SELL = (1 << 8) | (1 << 12)
    }
}
