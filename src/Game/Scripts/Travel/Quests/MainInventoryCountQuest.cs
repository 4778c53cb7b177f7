/*
 * Completes when the main inventory holds enough items that match the setup. Nothing is saved:
 * GetCurrentCount reads the inventory each time EvaluateQuest or GetProgressText runs. Inventory
 * changes are wired straight to NotifyQuestProgressChanged. GetCurrentCount picks one source in
 * priority order (explicit items, then filter, then properties), combined with one of two modes:
 * counting distinct kinds or summing quantities.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainInventoryCountQuest : BaseQuest
{
    #region ClassSpecific
    [System.Serializable]
    public class QuestSetup
    {
        public bool useSpecificItems;
        public List<ItemData> validItems = new List<ItemData>();
        [Tooltip("Any item with any of those property will increment the counter")]
        public List<ItemProperty> itemProperties = new List<ItemProperty>();
        /// <summary>
        /// When true, counts kinds of items held rather than total quantity.
        /// </summary>
        public bool onlyCountDifferentItems;
        public bool useFilter;
        [Tooltip("Any item in this filter will increment the counter")]
        public BaseItemFilter filter;
        public int count = 1;
        /// <summary>
        /// When set, the description has every occurrence of stringToReplace replaced with the
        /// target count. For example, with "#" and count 5, "Collect # flowers" becomes "Collect 5
        /// flowers".
        /// </summary>
        public bool replaceSomethingByCountInDescription;
        public string stringToReplace;
    }

    public QuestSetup _questSetup = new QuestSetup();
    #endregion

    protected override void InitiateInternal()
    {
        GameUtil.MainInventory.InventoryChanged += NotifyQuestProgressChanged;
    }

    protected override void TerminateInternal()
    {
        // The null check lets termination run when the inventory no longer exists.
        if (GameUtil.MainInventory != null)
            GameUtil.MainInventory.InventoryChanged -= NotifyQuestProgressChanged;
    }

    public override bool EvaluateQuest()
    {
        return GetCurrentCount() >= _questSetup.count;
    }

    public override string GetQuestDescription()
    {
        string description = base.GetQuestDescription();
        if (_questSetup.replaceSomethingByCountInDescription)
        {
            description = description.Replace(_questSetup.stringToReplace, _questSetup.count.ToString());
        }
        return description;
    }

    public override string GetProgressText()
    {
        if (_questSetup.count > 1)
        {
            string text = GetCurrentCount().ToString() + "/" + _questSetup.count.ToString();
            return text;
        }
        return "";
    }

    int GetCurrentCount()
    {
        int count = 0;
        if (_questSetup.onlyCountDifferentItems)
        {
            // Priority: useSpecificItems overrides useFilter, and useFilter overrides
            // itemProperties.
            if (_questSetup.useSpecificItems)
            {
                // Each listed item adds at most 1: with list A, B, C and an inventory of 10 A and
                // 1 C this gives 2. Quantity mode would give 11.
                foreach (ItemData item in _questSetup.validItems)
                {
                    if (GameUtil.MainInventory.HasItem(item))
                        count++;
                }
            }
            else if (_questSetup.useFilter)
            {
                count += GameUtil.MainInventory.CountItemsInFilter(_questSetup.filter);
            }
            else
            {
                count += GameUtil.MainInventory.CountItemOfType(_questSetup.itemProperties);
            }
        }
        else
        {
            if (_questSetup.useSpecificItems)
            {
                foreach (ItemData item in _questSetup.validItems)
                {
                    // Quantities are summed per listed item, so an item listed twice is counted
                    // twice.
                    count += GameUtil.MainInventory.GetItemCount(item);
                }
            }
            else if (_questSetup.useFilter)
            {
                List<ItemStack> items = GameUtil.MainInventory.GetFilteredItems(_questSetup.filter);
                // Sums the stack quantities the filter returns: stacks of 3 and 4 give 7.
                foreach (ItemStack stack in items)
                {
                    count += stack.Quantity;
                }
            }
            else
            {
                List<ItemStack> items = GameUtil.MainInventory.GetItemsOfType(_questSetup.itemProperties);
                foreach (ItemStack stack in items)
                {
                    count += stack.Quantity;
                }
            }
        }
        return count;
    }
}
