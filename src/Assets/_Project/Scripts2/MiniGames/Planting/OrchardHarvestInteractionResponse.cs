/*
 * Handles the orchard harvest. When the harvest begins, rewards come from the planting data's
 * yield and ORCHARD_YIELD fires with the grown item's name. When it completes, the fruit grower's
 * growth clock restarts and its fruit sprites are cleared.
 */
using UnityEngine;

public class OrchardHarvestInteractionResponse : BaseHarvestInteractionResponse
{
    public FruitGrower _fruitGrower;

    protected override void OnHarvestBegun()
    {
        PlantingMinigameData plantingData = _grower.growingSeed.plantingData;
        _currentRewards = plantingData.yield.GetItemDatas();


        GameUtil.EventManager.FireEvent(GameEventType.ORCHARD_YIELD, new GenericGameEventParams(plantingData.growsInto.name));
    }

    protected override void OnHarvestCompleted()
    {
        _fruitGrower.SetFruitHarvestedTime();
        _fruitGrower.UpdateFruitSprite(null);
    }
}
