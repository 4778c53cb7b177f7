/*
 * Each time the object is enabled, spawns one unit for every item data the creator returns; a null
 * list spawns nothing.
 */
using UnityEngine;

public class SpawnItemOnEnable : ItemSpawner
{
    public ItemCreator _itemCreator;

    private void OnEnable()
    {
        var itemDatas = _itemCreator.GetItemDatas();
        if (itemDatas == null) return;

        for (var i = 0; i < itemDatas.Count; i++)
        {
            Spawn(itemDatas[i], 1);
        }
    }
}
