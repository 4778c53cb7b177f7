/*
 * Lookup table asset for ItemData, read from the ItemData folder under the base data path. Each
 * entry is keyed by HashUtility.LongHash of its asset name, the same hash that
 * SerializableItemData saves.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/ItemDataLookupTable", order = 2)]
public class ItemDataLookupTable : DataLookupTable<ItemData>
{
    private static string ITEM_DATA_DIRECTORY = "ItemData";

    protected override string GetDirectoryName() => ITEM_DATA_DIRECTORY;
    protected override string GetDirectoryPath() => DATA_DIRECTORY_PATH + ITEM_DATA_DIRECTORY;

    protected override long GetKey(ItemData data)
    {
        return HashUtility.LongHash(data.name);
    }
}
