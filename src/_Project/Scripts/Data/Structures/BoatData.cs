// Data of one boat size: its scene and what upgrading to it costs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatData", order = 1)]
public class BoatData : ScriptableObject, IInventoryRequirement
{
    /// <summary>
    /// An inspector-editable item and quantity, turned into an ItemStack only when asked.
    /// </summary>
    [Serializable]
    public class RequiredItem
    {
        public ItemData item;
        public int quantity;
    }

    public BoatType type;
    public SceneField scene;
    public LocalizedString locDescription;
    public int glimCost;
    public List<RequiredItem> requiredItems = new List<RequiredItem>();

    public int GetGlimCost()
    {
        return glimCost;
    }

    public List<ItemStack> GetItemRequirements()
    {
        // Builds a new list of new stacks on every call, one per entry and in order; entries for
        // the same item are not merged.
        return requiredItems.Select(r => new ItemStack(r.item, r.quantity)).ToList();
    }
}
