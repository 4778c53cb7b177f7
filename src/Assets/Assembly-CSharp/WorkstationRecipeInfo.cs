/*
 * Recipe snapshot built for the choice display, holding the required items, reward items and
 * condition. CanCraft applies the same covering rule to itemsToCollect.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WorkstationRecipeInfo
{
  public List<ItemData> itemsToCollect;
  public List<ItemData> rewards;
  public EventCondition condition;

  public WorkstationRecipeInfo(
    List<ItemData> itemsToCollect,
    List<ItemData> rewards,
    EventCondition condition)
  {
    // The lists are stored as given rather than copied, so they stay shared with the caller's
    // lists.
    this.itemsToCollect = itemsToCollect;
    this.rewards = rewards;
    this.condition = condition;
  }

  public bool CanCraft(IEnumerable<ItemData> collection)
  {
    if (!this.condition.Evaluate())
      return false;
    List<ItemData> itemDataList = new List<ItemData>((IEnumerable<ItemData>) this.itemsToCollect);
    foreach (ItemData itemData in collection)
    {
      if (itemDataList.Count > 0)
      {
        if (itemDataList.Contains(itemData))
          itemDataList.Remove(itemData);
      }
      else
        break;
    }
    return itemDataList.Count <= 0;
  }
}
