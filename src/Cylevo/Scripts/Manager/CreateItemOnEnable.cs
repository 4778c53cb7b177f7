/*
 * Each time the component is enabled, adds every item data produced by the item creator to the
 * target inventory, and does nothing when no inventory is assigned.
 */
using UnityEngine;

public class CreateItemOnEnable : MonoBehaviour
{
    public ItemCreator _itemCreator;
    public Inventory _targetInventory;
    private GameObject _spawnedObjectHolder;
    private void OnEnable()
    {
        if (_targetInventory != null)
        {
            var datas = this._itemCreator.GetItemDatas();
            for (int i = 0; i < datas.Count; i++)
            {
                this._targetInventory.AddItem(datas[i]);
            }
            return;
        }

    }
}
