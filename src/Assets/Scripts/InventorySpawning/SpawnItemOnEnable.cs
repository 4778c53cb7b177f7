using UnityEngine;

public class SpawnItemOnEnable : ItemSpawner
{
    public ItemCreator _itemCreator;

    private void OnEnable()
    {
        var itemDatas = _itemCreator.GetItemDatas();

        for (var i = 0; i < itemDatas.Count; i++)
        {
            Spawn(itemDatas[i], 1);
        }
    }
}
