/*
 * Requires both a currency amount and a set of item stacks in the main inventory. The class
 * implements IInventoryRequirement itself, and EvaluateQuest passes itself to
 * MeetInventoryRequirement. Both requirement getters delegate to an external ScriptableObject when
 * one implementing the interface is assigned, so the inventory check and the step list use that
 * object's cost and items. Currency and inventory changes only raise notifications.
 * GetQuestStepsDescription builds one progress line per requirement.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MainInventoryQuest : BaseQuest, IInventoryRequirement
{
    #region ClassSpecific
    [System.Serializable]
    public class QuestSetup
    {
        public float glim;

        /// <summary>
        /// Used only when no external requirement object is assigned.
        /// </summary>
        public List<ItemStack> items;
    }

    public QuestSetup _questSetup = new QuestSetup();

    /// <summary>
    /// When set, step lines come from the base class instead of the per-requirement list.
    /// </summary>
    public bool _hideQuestSteps;
    #endregion

    public ScriptableObject _externalRequirementObject;

    /// <summary>
    /// Derived from _externalRequirementObject in Awake and OnValidate. It is null when that object
    /// does not implement IInventoryRequirement.
    /// </summary>
    [SerializeField] IInventoryRequirement _externalRequirement;

    private void Awake()
    {
        _externalRequirement = _externalRequirementObject as IInventoryRequirement;
    }
    private void OnValidate()
    {
        _externalRequirement = _externalRequirementObject as IInventoryRequirement;
        // Editor assignment of an object lacking the interface is cleared, so the field holds only
        // usable requirement objects.
        if (_externalRequirement == null)
            _externalRequirementObject = null;
    }

    protected override void InitiateInternal()
    {
        GameUtil.CurrencyManager.CurrencyChanged += OnCurrencyChanged;
        GameUtil.MainInventory.InventoryChanged += OnInventoryChanged;
    }

    protected override void TerminateInternal()
    {
        if (GameUtil.CurrencyManager != null)
            GameUtil.CurrencyManager.CurrencyChanged -= OnCurrencyChanged;

        if (GameUtil.MainInventory != null)
            GameUtil.MainInventory.InventoryChanged -= OnInventoryChanged;
    }

    public override bool EvaluateQuest()
    {
        // The currency test runs first. With no CurrencyManager it is skipped, and only the
        // inventory requirement decides.
        if (GameUtil.CurrencyManager != null && GameUtil.CurrencyManager.currency < GetGlimCost())
        {
            return false;
        }
        return GameUtil.MainInventory.MeetInventoryRequirement(this);
    }

    #region EventCallbacks

    void OnInventoryChanged()
    {
        NotifyQuestProgressChanged();
    }

    void OnCurrencyChanged(int currencyChange)
    {
        NotifyQuestProgressChanged();
    }

    #endregion

    bool ShowCondition()
    {
        return _externalRequirement == null;
    }

    public int GetGlimCost()
    {
        // The check against this prevents a self-delegation that would recurse without end.
        if (_externalRequirement != null && _externalRequirement != this)
            return _externalRequirement.GetGlimCost();
        // The configured float is rounded to a whole cost: 12.4 gives 12 and 12.6 gives 13.
        return Mathf.RoundToInt(_questSetup.glim);
    }

    public List<ItemStack> GetItemRequirements()
    {
        if (_externalRequirement != null && _externalRequirement != this)
            return _externalRequirement.GetItemRequirements();
        return _questSetup.items;
    }

    public override List<string> GetQuestStepsDescription()
    {
        if (_hideQuestSteps)
            return base.GetQuestStepsDescription();

        List<string> descriptions = new List<string>();
        // No currency line is shown when the cost is zero.
        if (GetGlimCost() > 0)
        {
            // The shown amount is capped at the cost: 80 held against a cost of 50 shows
            // "(50/50)".
            descriptions.Add(GameUtil.CurrencyManager._currencyWord + " (" + Mathf.Min(GameUtil.CurrencyManager.currency, GetGlimCost()).ToString() + "/" + GetGlimCost().ToString() + ")");
        }
        foreach (ItemStack i in GetItemRequirements())
        {

            int count = 0;
            // For a spirit-flower requirement, every spirit-flower item in the inventory counts,
            // not just the listed kind.
            if (i.Item.IsProperty(ItemProperty.SPIRIT_FLOWER))
            {
                count = GameUtil.MainInventory.CountItemOfType(new List<ItemProperty>() { ItemProperty.SPIRIT_FLOWER });
            }
            else
            {
                count = GameUtil.MainInventory.GetItemCount(i.Item);
            }
            // The held count is capped at the required quantity, so 7 held of 5 shows "(5/5)".
            descriptions.Add(i.Item.displayName + " (" + Mathf.Min(count, i.Quantity).ToString() + "/" + i.Quantity.ToString() + ")");
        }
        return descriptions;
    }
}
