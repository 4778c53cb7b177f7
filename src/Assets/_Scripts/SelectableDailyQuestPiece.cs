/*
 * Draws one daily quest in the grid: title, items to collect with owned and required counts, item
 * rewards, a glim reward and a separator. OnObjectChanged rebuilds all of it from the new quest,
 * or clears the spawned rows when the quest is null. OnStateChange tints the text of the item rows
 * on hover or press and restores it on Normal.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectableDailyQuestPiece : SelectableObjectPiece<DailyQuestDisplay.DailyQuestInfo>
{

    public TextMeshProUGUI _bundleTitle;

    public GameObject _glimInfo;
    public TextMeshProUGUI _glimText;

    public GameObject _separator;

    public Transform _itemsToCollectHolder;
    public Transform _rewardsHolder;
    public Color _itemToCollectHoverColor;
    public Color _normalColor;

    public RequirementDisplayComponent _itemRequirementTemplate;
    public ItemStackSelectablePiece _rewardItemTemplate;


    /// <summary>
    /// Only Hovered, Pressed and Normal change colors. Any other state keeps the current text
    /// colors.
    /// </summary>
    protected override void OnStateChange(SelectionState oldState, SelectionState newState)
    {
        if (newState == SelectionState.Hovered || newState == SelectionState.Pressed)
        {
            // Recolors every text under each row, so rows spawned by SetQuestInfo are covered.
            foreach (Transform child in _itemsToCollectHolder)
            {
                foreach (TextMeshProUGUI texts in child.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    texts.color = _itemToCollectHoverColor;
                }
            }
        }
        else if (newState == SelectionState.Normal)
        {
            foreach (Transform child in _itemsToCollectHolder)
            {
                foreach (TextMeshProUGUI texts in child.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    texts.color = _normalColor;
                }
            }
        }
    }


    protected override void OnObjectChanged(DailyQuestDisplay.DailyQuestInfo oldQuest, DailyQuestDisplay.DailyQuestInfo newQuest)
    {
        base.OnObjectChanged(oldQuest, newQuest);
        // A null quest only clears the rows and the glim text. The title and section visibility
        // keep their last values.
        if (newQuest == null)
        {
            ClearQuestInfo();
            return;
        }

        SetQuestInfo(newQuest);
    }

    private void SetQuestInfo(DailyQuestDisplay.DailyQuestInfo questInfo)
    {
        //remove holder prefab children
        while (_itemsToCollectHolder.childCount > 0)
        {
            Transform trans = _itemsToCollectHolder.GetChild(0);
            trans.SetParent(null);
            GameObject.Destroy(trans.gameObject);
        }
        while (_rewardsHolder.childCount > 0)
        {
            Transform trans = _rewardsHolder.GetChild(0);
            trans.SetParent(null);
            GameObject.Destroy(trans.gameObject);
        }

        //Spawn items to collect and their quantities
        _bundleTitle.text = questInfo.displayName;

        foreach (ItemStack stack in questInfo.itemsToCollect)
        {
            // Each row shows how many of the item the main inventory holds now against the quest
            // quantity. The count is read only when the quest is set.
            GameObject.Instantiate<RequirementDisplayComponent>(_itemRequirementTemplate, _itemsToCollectHolder).SetDisplay(stack.Item, GameUtil.MainInventory.GetItemCount(stack.Item), stack.Quantity);
        }


        //Spawn Rewards
        if (questInfo.rewards.Count > 0)
        {
            // The reward section is hidden when there are no item rewards.
            _rewardsHolder.gameObject.SetActive(true);
            foreach (ItemStack item in questInfo.rewards)
            {
                // Each reward piece gets its own new ItemStack rather than the quest's stack.
                GameObject.Instantiate<ItemStackSelectablePiece>(_rewardItemTemplate, _rewardsHolder).SetObject(new ItemStack(item.Item, item.Quantity));
            }
        }
        else
        {
            _rewardsHolder.gameObject.SetActive(false);

        }

        // The glim section shows only for a reward above zero. Otherwise its text is emptied.
        if (questInfo.glimReward > 0)
        {
            _glimText.text = questInfo.glimReward.ToString();
            _glimInfo.SetActive(true);
        }
        else
        {
            _glimText.text = "";
            _glimInfo.SetActive(false);
        }

        // The separator shows only when both glim and item rewards are shown. For example, 20 glim
        // with one item reward shows it.
        if (questInfo.glimReward > 0 && questInfo.rewards.Count > 0)
        {
            _separator.SetActive(true);
        }
        else
        {
            _separator.SetActive(false);

        }
    }

    /// <summary>
    /// Removes all spawned item and reward rows and empties the glim text.
    /// </summary>
    private void ClearQuestInfo()
    {
        while (_itemsToCollectHolder.childCount > 0)
        {
            Transform trans = _itemsToCollectHolder.GetChild(0);
            trans.SetParent(null);
            GameObject.Destroy(trans.gameObject);
        }
        while (_rewardsHolder.childCount > 0)
        {
            Transform trans = _rewardsHolder.GetChild(0);
            trans.SetParent(null);
            GameObject.Destroy(trans.gameObject);
        }
        _glimText.text = "";


    }

}
