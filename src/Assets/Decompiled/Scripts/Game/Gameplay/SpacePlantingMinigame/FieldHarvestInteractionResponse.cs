/*
 * Field harvest: rewards are the seed's yield items, a field-yield event names the grown item, and
 * on completion one unit of the seed's source item leaves the grower's target inventory.
 */
using UnityEngine;

public class FieldHarvestInteractionResponse : BaseHarvestInteractionResponse
{
	protected override void OnHarvestBegun()
	{
		PlantingMinigameData plantingData = _grower.growingSeed.plantingData;
		_currentRewards = plantingData.yield.GetItemDatas();
		GameUtil.EventManager.FireEvent(GameEventType.FIELD_YIELD, new GenericGameEventParams(plantingData.growsInto.name));
	}

	protected override void OnHarvestCompleted()
	{
		_grower._targetInventory.RemoveItem(_grower.growingSeed.fromItem, 1);
	}
}
