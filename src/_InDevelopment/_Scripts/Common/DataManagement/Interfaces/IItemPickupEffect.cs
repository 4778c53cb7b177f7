/// <summary>
/// Callback run with the ItemData of a picked-up item.
/// </summary>
public interface IItemPickupEffect
{
	void OnItemPickup(ItemData item);
}
