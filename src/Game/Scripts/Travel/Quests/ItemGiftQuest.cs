/*
 * Advances as the player gives special items to one spirit, with the item to give changing as the
 * count grows. SetCurrentItem sorts the steps by count, highest first, and picks the first one
 * whose count is at most currentCount + 1. It registers that step's reaction with the spirit's
 * state and listens for it being given. Each gift bumps the count, swaps in the next step's
 * reaction and notifies listeners. The quest is complete once the count reaches the highest step
 * count, and only that count is saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGiftQuest : BaseQuest
{
    #region ClassSpecific

    [System.Serializable]
    public class ItemGiftQuestStep
    {
        public SpecialItemReaction item;
        public int count = 1;
    }

    public SpiritType _spiritType;
    [Tooltip("Will use the one with the highest count fulfilling currentCount <= count + 1")]
    public List<ItemGiftQuestStep> _steps;
    [System.NonSerialized]
    private int _currentCount = 0;
    /// <summary>
    /// Fetched in InitiateInternal, which must run before SetCurrentItem or TerminateInternal touch
    /// it.
    /// </summary>
    private SpiritState _spiritState;

    private SpecialItemReaction _currentItem;

    public bool _showGiveMenuWhenQuestActive = true;

    bool ValidateSpiritType(SpiritType spiritType) { return spiritType == (graph as QuestGraph)._spiritType; }
    #endregion

    protected override void InitiateInternal()
    {
        _spiritState = SpiritsStateManager.GetInstance().GetSpiritState(_spiritType);
        SetCurrentItem();
    }

    protected override void TerminateInternal()
    {
        if (_currentItem != null)
        {
            _spiritState.RemoveSpecialItemReaction(_currentItem);
            _currentItem.ItemGiven -= OnItemGiven;
        }
    }

    private void SetCurrentItem()
    {
        // The previous reaction is unregistered and its handler detached first, so only one step's
        // item is live at a time.
        if (_currentItem != null)
        {
            _spiritState.RemoveSpecialItemReaction(_currentItem);
            _currentItem.ItemGiven -= OnItemGiven;
        }
        _steps.Sort((a, b) => { return b.count.CompareTo(a.count); });
        // Example: step counts 1, 3 and 5 sort to 5, 3, 1. With currentCount 2 the first count at
        // or below 3 is 3, so that step is chosen. If no count qualifies, no new reaction is
        // registered.
        var step = _steps.Find(p => p.count <= _currentCount + 1);
        if (step != null)
        {
            _currentItem = step.item;
            _spiritState.AddSpecialItemReaction(_currentItem);
            _currentItem.ItemGiven += OnItemGiven;
        }
    }

    public override bool EvaluateQuest()
    {
        _steps.Sort((a, b) => { return b.count.CompareTo(a.count); });
        // After the descending sort, index 0 holds the largest count, which is the completion
        // target.
        return _currentCount >=  _steps[0].count;
    }
    public override byte[] SaveProgress()
    {
        return DataSerializer.Serialize(_currentCount);
    }

    public override void LoadProgress(byte[] progress)
    {
        if (progress != null)
        {
            _currentCount = DataSerializer.Deserialize<int>(progress);
        }
        else
        {
            _currentCount = 0;
        }
    }

    #region EventCallbacks

    void OnItemGiven(SpecialItemReaction item)
    {
        // The count is raised before SetCurrentItem, so the next step is chosen using the new
        // total. Listeners are notified only after the swap.
        _currentCount++;
        SetCurrentItem();
        NotifyQuestProgressChanged();
    }


    #endregion

    public override string GetProgressText()
    {
        _steps.Sort((a, b) => { return b.count.CompareTo(a.count); });
        // A single-gift quest, where the largest count is 1, shows no counter. Otherwise, for
        // example, "2/5".
        if (_steps[0].count == 1)
            return "";

        string text = _currentCount.ToString() + "/" + _steps[0].count.ToString();
        return text;
    }
}
