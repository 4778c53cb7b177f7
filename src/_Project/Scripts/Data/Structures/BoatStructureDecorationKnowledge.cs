/*
 * Knowledge asset for a decoration upgrade. It carries the upgrade's name, description and sprite,
 * each in a normal and a hidden variant, and its price in glim and items. Unlocking it fires
 * UPGRADE_BLUEPRINT_UNLOCKED carrying this asset. During play, its item requirements can switch to
 * a list that depends on a game flag.
 */
using System.Collections.Generic;

using UnityEngine;

[CreateAssetMenu(fileName = "New Upgrade Knowledge", menuName = "Cylevo/Structures/BoatStructureDecorationKnowledge")]
public class BoatStructureDecorationKnowledge : Knowledge, IInventoryRequirement
{
    public BoatBuildingData _building;

    [HideInInspector]
    public string _nameLocKey;
    public LocalizedString _nameLOC;

    [HideInInspector]
    public string _descriptionLocKey;
    public LocalizedString _descriptionLOC;

    public Sprite _sprite;

    public GameFlag _addFlag;

    public bool _knownByDefault;

    public bool _isHidden;
    [HideInInspector] public string _hiddenNameLocKey;
    public LocalizedString _hiddenNameLOC;
    [HideInInspector] public string _hiddenDescriptionLocKey; 
    public LocalizedString _hiddenDescriptionLOC;
    public Sprite _hiddenSprite;

    public int _glimCost;

    [SerializeField] private List<ItemStack> _itemsRequirement = new List<ItemStack>();
    [SerializeField] private List<BoatComponentData.ConditionalRequirements> _conditionalRequirements = new List<BoatComponentData.ConditionalRequirements>();

    protected override void FireSpecificGameEvent()
    {
        GameUtil.EventManager.FireEvent(GameEventType.UPGRADE_BLUEPRINT_UNLOCKED, new UpgradeBlueprintUnlockedEventParams(this));
    }

    public int GetGlimCost()
    {
        return _glimCost;
    }

    public List<ItemStack> GetItemRequirements()
    {
        // In play mode the first conditional entry whose flag is held wins, so list order sets
        // priority. In the editor, or when no flag matches, the default list is returned.
        if (Application.isPlaying)
        {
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
}
