/*
 * Accepts only items whose planting data matches validSeedType and that the base container also
 * allows.
 */
using UnityEngine;

public class PlantingSeedContainer : Container
{
	public PlantingMinigameData.Type validSeedType;
	
	public override bool CanStore(ItemData item)
	{
		var plantData = item.GetData<PlantingMinigameData>();
		return plantData != null && plantData.type == validSeedType && base.CanStore(item);
	}
}
