/*
 * On completion, adds every item data produced by _item to the simulator's inventory, one unit
 * each.
 */
using UnityEngine;

public class ESCreateResource : ESAction
{
    public ItemCreator _item;

    protected override void CompleteActionInternal()
    {
        foreach (var item in _item.GetItemDatas())
        {
            _simulator.inventory.AddItem(item);
        }
        
        base.CompleteActionInternal();
    }
}
