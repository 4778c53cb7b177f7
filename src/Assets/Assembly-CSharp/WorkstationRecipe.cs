/*
 * Recipe asset holding required items, points needed, a strain multiplier, heating time, a craft
 * condition and a reward. CanCraft is true only when the condition passes and the collection
 * covers every required entry, counting repeats.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Cylevo/Minigame/WorkstationRecipe", order = 1)]
public class WorkstationRecipe : ScriptableObject
{
  public List<ItemData> _requiredItems = new List<ItemData>();
  [Tooltip("The amount of points needed for the transform to occur")]
  public float craftSuccessfulValue = 30f;
  [Tooltip("Strain applied at each hit is multiplied by this value")]
  public float strainMultiplier = 1f;
  public float heatingTime = 0.5f;
  public EventCondition _craftCondition;
  public ItemCreator reward;

  public bool CanCraft(IEnumerable<ItemData> collection)
  {
    if (!this._craftCondition.Evaluate())
      return false;
    List<ItemData> itemDataList = new List<ItemData>((IEnumerable<ItemData>) this._requiredItems);
    // Each collection item strikes one matching entry from a copy of the list, so required A, A
    // needs two A's. The loop stops once all entries are struck.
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
