/*
 * Records seen items and buildings as 64-bit hashes of their asset names, in two sets that are
 * published through GameUtil and saved with DataSerializer. The Mark methods add a hash and raise
 * the matching event only on the first sighting, so listeners hear about each object once per
 * save. The Is methods answer from the same sets.
 */
using System;
using System.Collections.Generic;

// Which items and buildings the player has seen in the menus (for the "new" notifications), kept in the save game.
public class SeenObjectsManager : SerializableObject
{
    [Serializable]
    public class SeenObjects
    {
        /// <summary>
        /// The sets store hashes rather than references, so they survive serialization. Two names
        /// that hash alike count as one object.
        /// </summary>
        public HashSet<long> items = new HashSet<long>();
        public HashSet<long> buildings = new HashSet<long>();
    }

    public ActionDelegate<Action<ItemData>> NewItemDataSeen = new ActionDelegate<Action<ItemData>>();
    public ActionDelegate<Action<BoatBuildingData>> NewBuildingSeen = new ActionDelegate<Action<BoatBuildingData>>();

    private SeenObjects _seen = new SeenObjects();

    protected override void Awake()
    {
        GameUtil.SeenObjectsManager = this;
        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (GameUtil.SeenObjectsManager == this)
        {
            GameUtil.SeenObjectsManager = null;
        }
    }

    public bool IsItemSeen(ItemData item)
    {
        // Null counts as seen, so a missing item never shows as new.
        return item == null || _seen.items.Contains(HashUtility.LongHash(item.name));
    }

    public void MarkItemAsSeen(ItemData item)
    {
        // HashSet.Add returns false for a hash that is already known, so the event fires only on
        // the first mark.
        if (item != null && _seen.items.Add(HashUtility.LongHash(item.name)))
        {
            NewItemDataSeen.Invoke(item);
        }
    }

    public bool IsBuildingSeen(BoatBuildingData building)
    {
        // As with items, a null building counts as seen.
        return building == null || _seen.buildings.Contains(HashUtility.LongHash(building.name));
    }

    public void MarkBuildingAsSeen(BoatBuildingData building)
    {
        if (building != null && _seen.buildings.Add(HashUtility.LongHash(building.name)))
        {
            NewBuildingSeen.Invoke(building);
        }
    }

    public override byte[] Serialize()
    {
        return DataSerializer.Serialize(_seen);
    }

    public override void Deserialize(byte[] data)
    {
        // A null result from the serializer falls back to empty sets.
        _seen = DataSerializer.Deserialize<SeenObjects>(data) ?? new SeenObjects();
    }

    public override void NewSerializable()
    {
        _seen = new SeenObjects();
    }
}
