/*
 * An NPC with a cooking ingredient spends one unit of it, receives one of each item the loot table
 * returns, and plays an animation; the interaction ends when that clip completes. Its spirit type
 * also gets a status flag, and the active agenda entry's cooldown condition is refreshed.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCCookFood : InteractionResponse
{
    public ConditionalLootSelectionTable _lootTable;
    public string _animation;
    public StatusFlag _statusFlagToAdd;

    protected override void OnInteractionStart()
    {
        List<ItemProperty> cookings = new List<ItemProperty>();
        cookings.Add(ItemProperty.COOKING_INGREDIENT);
        if (!interactingCharacter._inventory.HasItemType(cookings))
        {
            InteractEnd();
            return;
        }

        List<ItemStack> ingredients = interactingCharacter._inventory.GetItemsOfType(cookings);

        if (ingredients != null && ingredients.Count > 0)
        {
            // Only one unit of the first matching stack is consumed.
            interactingCharacter._inventory.RemoveItem(ingredients[0].Item, 1, false);
        }
        
        foreach (ItemData food in _lootTable.GetItemDatas())
        {
            interactingCharacter._inventory.AddItem(food, 1, false);
        }        

        interactingCharacter._animator.AnimationCompleted += OnAnimationCompleted;

        if (!string.IsNullOrEmpty(_animation))
        {
            interactingCharacter._animator.Play(_animation);
        }
        else
        {
            // With no animation the interaction ends at once, yet the flag and cooldown steps
            // below still run.
            InteractEnd();
        }

        SpiritManager mgr = interactingCharacter.GetComponent<SpiritManager>();

        if (mgr != null)
        {
            SpiritsStateManager.GetInstance().AddFlag(mgr._type, _statusFlagToAdd);
        }

        // The agenda must have an active entry here.
        CooldownAgendaCondition cdCondition = interactingCharacter._agenda.activeEntry.GetComponent<CooldownAgendaCondition>();
        if (cdCondition != null)
        {
            cdCondition.UpdateCondition();
        }
    }

    private void OnAnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        // Completions of other clips are ignored.
        if (clip.name == _animation)
        {
            InteractEnd();
        }
    }

    protected override void OnInteractionEnd()
    {
        interactingCharacter._animator.AnimationCompleted -= OnAnimationCompleted;
    }
}
