/*
 * Completes once the flag named by the upgrade data's flagToSet is set in GameFlagManager. The
 * quest registers itself as a flag listener only while active and re-announces progress on flag
 * changes. Cost and item needs come from the upgrade data, with zero and an empty list when none
 * is assigned. Step lines count spirit-flower requirements over the whole spirit-flower category
 * instead of the exact item.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatUpgradeQuest : BaseQuest, IInventoryRequirement, IFlagListener
{
    public bool _hideQuestSteps;
    public BaseUpgradeData _upgradeData;

    protected override void InitiateInternal()
    {
        GameFlagManager.GetInstance().AddFlagListener(this);
    }

    protected override void TerminateInternal()
    {
        GameFlagManager.GetInstance().RemoveFlagListener(this);
    }
    public override bool EvaluateQuest()
    {
        // Requires _upgradeData to be assigned, since flagToSet is read from it directly.
        return GameFlagManager.GetInstance().HasFlag(_upgradeData.flagToSet);
    }

    public int GetGlimCost()
    {
        if (_upgradeData != null)
        {
            return _upgradeData.GetGlimCost();
        }
        return 0;
    }

    public List<ItemStack> GetItemRequirements()
    {
        if (_upgradeData != null)
        {
            return _upgradeData.GetItemRequirements();
        }

        return new List<ItemStack>();
    }

    public override List<string> GetQuestStepsDescription()
    {
        if (_hideQuestSteps)
        {
            return base.GetQuestStepsDescription();
        }

        List<string> steps = new List<string>();
        if (GetGlimCost() > 0)
        {
            steps.Add($"{GameUtil.CurrencyManager._currencyWord} ({Mathf.Min(GameUtil.CurrencyManager.currency, GetGlimCost())}/{GetGlimCost()})");
        }

        List<ItemStack> itemRequirements = GetItemRequirements();
        foreach (ItemStack stack in itemRequirements)
        {
            int inventoryCount = 0;
            // A requirement whose item has the SPIRIT_FLOWER property is counted with
            // CountItemOfType over the inventory's spirit-flower property, so different flowers
            // add to one shared count.
            if (stack.Item.IsProperty(ItemProperty.SPIRIT_FLOWER))
            {
                inventoryCount = GameUtil.MainInventory.CountItemOfType(GameUtil.MainInventory._spiritFlowerProperty);
            }
            else
            {
                inventoryCount = GameUtil.MainInventory.GetItemCount(stack.Item);
            }
            // Capped so that holding 5 of a required 3 shows "(3/3)".
            steps.Add($"{stack.Item.displayName} ({Mathf.Min(inventoryCount, stack.Quantity)}/{stack.Quantity})");
        }
        return steps;
    }

    public void FlagChanged(GameFlag flag, bool hasFlag)
    {
        // Runs for any flag change, not only flagToSet, so unrelated flag changes also raise a
        // progress notification.
        NotifyQuestProgressChanged();
    }

    public bool IsTemporary()
    {
        return false;
    }
}
