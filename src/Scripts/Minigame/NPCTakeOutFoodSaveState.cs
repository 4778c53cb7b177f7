/*
 * Plugs NPCTakeOutFood into the SerializableObject save flow by forwarding each call to the
 * referenced component, which must be assigned.
 */
using UnityEngine;

public class NPCTakeOutFoodSaveState : SerializableObject
{
    public NPCTakeOutFood _takeOutFood;

    public override void Deserialize(byte[] data)
    {
        _takeOutFood.Deserialize(data);
    }

    public override void NewSerializable()
    {
        _takeOutFood.NewSerializable();
    }

    public override byte[] Serialize()
    {
        return _takeOutFood.Serialize();
    }
}
