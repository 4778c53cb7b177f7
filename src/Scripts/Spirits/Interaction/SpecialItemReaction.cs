/*
 * Describes a reaction to a special gift. IsValidItem decides whether a given item qualifies, and
 * NotifyItemGiven invokes the ItemGiven listeners with this reaction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class SpecialItemReaction
{
    public bool useSpecificItem = true;
    public ItemData item;

    [Tooltip("Any item with any of those property will increment the counter")]
    public List<ItemProperty> itemProperties = new List<ItemProperty>();
    [Tooltip("Any item with any of those property will NOT increment the counter")]
    public List<ItemProperty> excludedItemProperties = new List<ItemProperty>();
    [Tooltip("Any item in this set will count, regardless of properties")]
    public List<ItemData> itemSet = new List<ItemData>();
    
    public MoodChange moodChange;
	public string conversation = "Give Special";

    public bool useManualConversation;
    public Conversation manualConversation;

    public ActionDelegate<System.Action<SpecialItemReaction>> ItemGiven = new ActionDelegate<System.Action<SpecialItemReaction>>();

	public void NotifyItemGiven()
	{
        if (ItemGiven != null)
            ActionDelegateOverride.Invoke(ItemGiven, this);
	}

    public bool IsValidItem(ItemData itemData)
    {
        // In specific-item mode only that single item matches, and the set and property lists are
        // ignored.
        if (useSpecificItem)
        {
            return itemData == item;
        }

        if (itemSet.Count > 0 && itemSet.Contains(itemData))
        {
            return true;
        }

        // The set is checked first, so an item listed there counts even if it has an excluded
        // property. Otherwise the item needs at least one listed property and none of the excluded
        // ones, and an empty property list matches nothing.
        if(itemProperties.Count > 0 &&
            itemData.properties.Any(p => itemProperties.Contains(p)) &&
            !itemData.properties.Any(p => excludedItemProperties.Contains(p)))
        {
            return true;
        }

        return false;
    }
}
