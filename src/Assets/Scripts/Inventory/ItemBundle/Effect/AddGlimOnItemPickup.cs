/*
 * Pickup effect asset that adds its fixed glims amount to the shared currency on each pickup.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/AddGlimOnItemPickup", order = 1)]
public class AddGlimOnItemPickup : ScriptableObject, IItemPickupEffect
{
	public int glims;

    public void OnItemPickup(ItemData item)
    {
		GameUtil.CurrencyManager.currency += glims;
    }
}
