// Data of a piece the player can build on the boat: its scene, names, sprites, cost (flag-dependent variants) and build rules.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoatComponentData : Knowledge, IInventoryRequirement
{
    public static class ComponentStatus
    {
        public const KnowledgeStatus Unknown = KnowledgeStatus.UNDISCOVERED;
    }

    /// <summary>
    /// An item cost used instead of the default list while its flag is set.
    /// </summary>
    [Serializable]
    public class ConditionalRequirements
    {
        public GameFlag flag;
        public List<ItemStack> itemsRequirement = new List<ItemStack>();
    }

    public SceneField scene;
    public LocalizedString _componentNameLOC;
    public LocalizedString _componentDescriptionLOC;
    public List<ConditionalLocString> _conditionalBoatNames = new List<ConditionalLocString>();
    public List<ConditionalLocString> _conditionalBoatDescriptions = new List<ConditionalLocString>();
    public Sprite _componentSprite;
    public Sprite _blueprintSprite;

    public bool _isUnique;
    public bool _isFirstOneFree;
    public bool _canBeDestroyed = true;
    public EventCondition _destroyCondition = new EventCondition();

    public int _glimCost;
    [SerializeField] private List<ItemStack> _itemsRequirement = new List<ItemStack>();
    [SerializeField] private List<ConditionalRequirements> _conditionalRequirements = new List<ConditionalRequirements>();

    protected override void FireSpecificGameEvent()
    {
        GameUtil.EventManager.FireEvent(GameEventType.BLUEPRINT_UNLOCKED, new BlueprintUnlockedEventParams(this));
    }

    // The first one of a first-one-free piece costs nothing
    public int GetGlimCost()
    {
        return IsNextOneFree() ? 0 : _glimCost;
    }

    public List<ItemStack> GetItemRequirements()
    {
        // The free first one needs no items, so a new empty list is returned.
        if (IsNextOneFree())
        {
            return new List<ItemStack>();
        }
        // Flags are read only in play mode. In the editor, unless the next one is free, the
        // default list is returned.
        if (Application.isPlaying)
        {
            // The first entry in list order whose flag is set wins. The stored list itself is
            // returned, so changing it changes this asset's data.
            foreach (var stack in _conditionalRequirements)
            {
                if (GameFlagManager.GetInstance().HasFlag(stack.flag))
                {
                    return stack.itemsRequirement;
                }
            }
        }
        return _itemsRequirement;
    }

    // What the one on the boat was paid: nothing if it was the free first one
    public int GetPreviousGlimCost()
    {
        // Built once as the free first: the count is 1 and the cost is 0. Built twice:
        // WasBuiltForFree is false, and GetGlimCost, no longer free, gives _glimCost.
        return WasBuiltForFree() ? 0 : GetGlimCost();
    }

    public List<ItemStack> GetPreviousItemRequirements()
    {
        return WasBuiltForFree() ? new List<ItemStack>() : GetItemRequirements();
    }

    private bool IsNextOneFree()
    {
        // Without a BoatManager the next one is never free, so the full cost is charged.
        return _isFirstOneFree && GameUtil.BoatManager != null && !GameUtil.BoatManager.HasBuildingBeenBuiltBefore(scene.Name);
    }

    private bool WasBuiltForFree()
    {
        var built = GameUtil.BoatManager != null ? GameUtil.BoatManager.BoatScenesBuiltAtLeastOnce : null;
        // Counts the entries of BoatScenesBuiltAtLeastOnce that name this scene. One or none
        // counts as built for free, and so does having no manager or no record.
        return _isFirstOneFree && (built == null || built.Values.Count(s => s == scene.Name) <= 1);
    }
}
