/*
 * Raises OnEggAdded after a committed incubator trade, but only when the target inventory is full.
 */
using UnityEngine;
using UnityEngine.Events;

public class ChickenIncubatorHandler : MonoBehaviour
{
    public DirectTradeHandler _tradeHandler;
    public Inventory _targetInventory;
    public UnityEvent OnEggAdded;


	void OnEnable()
    {
        _tradeHandler.TradeCommited += TransactionCommitedCallbak;
    }



    void OnDisable()
    {
        _tradeHandler.TradeCommited -= TransactionCommitedCallbak;
    }

    private void TransactionCommitedCallbak()
    {
        // A trade that leaves free space in the inventory raises nothing.
        if(_targetInventory.IsFull() && OnEggAdded != null)
        {
            OnEggAdded.Invoke();
        }
    }
}
