/*
 * A button that can activate only when the main inventory holds at least the required quantity of
 * every item in its cost data, and that removes those quantities when it activates. With no cost
 * data assigned, it can always activate and costs nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class BuildModeComponentButton : BaseButton
{
    [Header("Additional Variables")]
    [Space(10)]
    public ComponentCost _costData;

    protected override bool CanActivate()
    {
        if(_costData == null)
        {
            return true;
        }

        bool canActivate = true;

        // The loop stops at the first requirement that falls short; for example, needing 3 of an
        // item while holding 2 makes the result false.
        for(int i = 0; i < _costData._itemRequirements.Count; ++i)
        {
            ItemStack itemStack = _costData._itemRequirements[i];

            if(GameUtil.MainInventory.GetItemCount(itemStack.Item) < itemStack.Quantity)
            {
                canActivate = false;
                break;
            }
        }

        return canActivate;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        if(_costData == null)
        {
            return;
        }

        // Item counts are not checked again here, so the removal relies on CanActivate having
        // passed for the same cost data.
        for(int i = 0; i < _costData._itemRequirements.Count; ++i)
        {
            ItemStack itemStack = _costData._itemRequirements[i];
            GameUtil.MainInventory.RemoveItem(itemStack.Item, itemStack.Quantity);
        }
    }
}
