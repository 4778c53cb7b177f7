/*
 * Trade response whose destination is the inventory of the Character on this object or its
 * parents, or null when there is none.
 */
using UnityEngine;

public class CharacterTradeInteractionResponse : BaseTradeInteractionResponse
{
    private Character _receivingCharacter;

    protected override Inventory _destinationInventory => _receivingCharacter != null ? _receivingCharacter._inventory : null;

    protected override void Awake()
    {
        base.Awake();
        _receivingCharacter = GetComponentInParent<Character>();
    }
}
