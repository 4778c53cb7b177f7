/*
 * When applied, this quest effect records the configured food item as eaten by the configured
 * spirit.
 */
using UnityEngine;

public class RegisterLastEatenFoodQuestEffect : ActiveQuestEffect
{
    public SpiritType _spirit;
    public ItemData _foodItem;

    public override void ApplyEffect()
    {
        SpiritsStateManager.GetInstance().GetSpiritState(_spirit).RegisterEatenFood(_foodItem);
    }
}
