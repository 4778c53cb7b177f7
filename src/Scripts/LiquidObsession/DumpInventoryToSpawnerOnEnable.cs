/*
 * On every enable, empties each listed inventory into pickups made by the spawner and then lines
 * those pickups up in a horizontal row centred on the first pickup's x. The spacing is
 * targetItemOffset, reduced so the row's total width stays within maxTotalItemOffsets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DumpInventoryToSpawnerOnEnable : MonoBehaviour
{
    public List<Inventory> inventories;
    public ItemSpawner spawner;
    public float targetItemOffset = 2.5f;
    public float maxTotalItemOffsets = 5f;

    void OnEnable()
    {
        List<ItemPickup> itemPickups = new List<ItemPickup>();

        foreach (Inventory inventory in inventories)
        {
            foreach (var item in inventory.GetItems())
            {
                itemPickups.AddRange(spawner.SpawnMultiple(item.Item, item.Quantity));
                inventory.RemoveStack(item);
            }
        }

        // A zero or negative target offset leaves every pickup where the spawner put it.
        if(targetItemOffset > 0 && itemPickups.Count > 0)
        {
            // Example: 6 pickups, target 2.5, max 5 gives min(2.5, 5/5) = 1; 2 pickups give
            // min(2.5, 5) = 2.5.
            float itemOffset = itemPickups.Count > 1 ? Mathf.Min(targetItemOffset, maxTotalItemOffsets / (float)(itemPickups.Count - 1)) : targetItemOffset;

            // Starts half the row width left of the first pickup, e.g. 6 pickups 1 apart from x =
            // 10 run from 7.5 to 12.5; y and z are kept per pickup.
            float itemOffsetX = itemPickups[0].transform.position.x - ((float)(itemPickups.Count - 1) * itemOffset * 0.5f);

            foreach(ItemPickup itemPickup in itemPickups)
            {
                itemPickup.transform.position = new Vector3(itemOffsetX, itemPickup.transform.position.y, itemPickup.transform.position.z);
                itemOffsetX += itemOffset;
            }
        }
    }

}
