using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/OnionMonkeyQuests/MonkeyQuest", order = 1)]
public class DailyQuest : ScriptableObject
{
    /// <summary>
    /// If true, quest will be selected as next quest in priority. If multiple quests are prioritised, will selected highest priority first.
    /// </summary>
    [Tooltip("If true, quest will be selected as next quest in priority. If multiple quests are prioritised, will selected highest priority first.")]
    public bool _prioritize;

    /// <summary>
    /// Highest priority is 0
    /// </summary>
    [Tooltip("Highest priority is 0")]
    public int _priority = 10000;

    /// <summary>
    /// IF true, will only apply priority until the first time the quest is selected
    /// </summary>
    [Tooltip("IF true, will only apply priority until the first time the quest is selected")]
    public bool _onlyPrioritizeOnce = true;

    /// <summary>
    /// If true, will only happen once ever
    /// </summary>
    [Tooltip("If true, will only happen once ever")]
    public bool _isUnique;

    /// <summary>
    /// This string is the name of quest. Suppose to be short and meaningful like "Mining quest"
    /// </summary>
    public LocalizedString _displayName;

    /// <summary>
    /// When this flag is enabled, the quest is completed
    /// </summary>
    public GameFlag _flagWhenCompleted;

    /// <summary>
    /// A list of items that are required to give for completing quest. 
    /// </summary>
    public List<ItemStack> _itemsToCollect = new List<ItemStack>();

    public List<EventCondition> _conditionSet;

    /// <summary>
    /// Total market value of items to collect
    /// </summary>
    public int _totalItemGlimValue;

    /// <summary>
    /// Total market value of rewards
    /// </summary>
    public int _totalRewardGlimValue;

    /// <summary>
    /// Which items will player collect when completing quest
    /// </summary>
    public List<ItemStack> _questItemRewards;

    /// <summary>
    /// Amount of glims to collect when completing quest
    /// </summary>
    public int _questGlimsReward;

    /// <summary>
    /// Returns if totalItemGlimValue is higher or equal to rewards, this method needs to have called to update variables
    /// </summary>
    /// <returns></returns>
    private bool IsItemsToCollectValueHigherThanReward()
    {
        // Equal values count as true, so 100 against 100 returns true.
        if (_totalItemGlimValue >= _totalRewardGlimValue)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Totals are recomputed in the editor on every change and serialized. Runtime reads the last
    /// values computed here.
    /// </summary>
    private void OnValidate()
    {
        _totalItemGlimValue = 0;
        foreach (var itemStack in _itemsToCollect)
        {
            // For example, an item valued 5 with quantity 3 adds 15.
            _totalItemGlimValue += itemStack.Item.relativeGlimValue * itemStack.Quantity;
        }

        _totalRewardGlimValue = 0;
        // Null reward entries are skipped.
        if (_questItemRewards.Count > 0)
        {
            foreach (var itemStack in _questItemRewards)
            {
                if (itemStack != null)
                {
                    _totalRewardGlimValue += itemStack.Item.relativeGlimValue * itemStack.Quantity;
                }
            }
            
        }
        // Glims are added directly, so item rewards worth 40 plus 25 glims give a total of 65.
        _totalRewardGlimValue += _questGlimsReward;
    }
}
