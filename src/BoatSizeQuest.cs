/*
 * Completes when the boat manager's current boat data equals the configured _upgradeData, and
 * checks again each time BoatUpgraded fires between InitiateInternal and TerminateInternal.
 * Through IInventoryRequirement it exposes that upgrade's glim cost and item list. It turns them
 * into progress lines, each capped at its target.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoatSizeQuest : BaseQuest, IInventoryRequirement
{
    public bool _hideQuestSteps;
    public BoatData _upgradeData;

    protected override void InitiateInternal()
    {
        GameUtil.BoatManager.BoatUpgraded += NotifyQuestProgressChanged;
    }

    protected override void TerminateInternal()
    {
        GameUtil.BoatManager.BoatUpgraded -= NotifyQuestProgressChanged;
    }

    public override bool EvaluateQuest()
    {
        // Equality with the exact data object is required, so a different boat data, whatever its
        // size, leaves the quest incomplete.
        return GameUtil.BoatManager.GetCurrentBoatData() == _upgradeData;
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
        // With _hideQuestSteps set, the base step list replaces the cost breakdown.
        if (_hideQuestSteps)
        {
            return base.GetQuestStepsDescription();
        }

        List<string> steps = new List<string>();
        if (GetGlimCost() > 0)
        {
            // Capped with Mathf.Min, so currency 30 against cost 50 shows "(30/50)" and currency
            // 80 shows "(50/50)".
            steps.Add($"{GameUtil.CurrencyManager._currencyWord} ({Mathf.Min(GameUtil.CurrencyManager.currency, GetGlimCost())}/{GetGlimCost()})");
        }

        List<ItemStack> itemRequirements = GetItemRequirements();
        foreach (ItemStack stack in itemRequirements)
        {
            int inventoryCount = GameUtil.MainInventory.GetItemCount(stack.Item);
            steps.Add($"{stack.Item.displayName} ({Mathf.Min(inventoryCount, stack.Quantity)}/{stack.Quantity})");
        }
        return steps;
    }
}
