// An upgrade bought at the shipwright: its price in glims and items, and the flag set once it is bought.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseUpgradeData : ScriptableObject, IInventoryRequirement
{
    public GameFlag flagToSet;
    public int glimCost;
    public List<BoatData.RequiredItem> requirements = new List<BoatData.RequiredItem>();

    public int GetGlimCost()
    {
        return glimCost;
    }

    public List<ItemStack> GetItemRequirements()
    {
        return requirements.Select(r => new ItemStack(r.item, r.quantity)).ToList();
    }
}
