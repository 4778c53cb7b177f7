/*
 * Asset listing workstation recipes. GetRecipe returns the first recipe whose required items the
 * collection covers, and ignores each recipe's craft condition.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Cylevo/Minigame/WorkstationRecipeTable", order = 1)]
public class WorkstationRecipeTable : ScriptableObject
{
  public List<WorkstationRecipe> _recipes = new List<WorkstationRecipe>();

  public WorkstationRecipe GetRecipe(IEnumerable<ItemData> collection)
  {
    Dictionary<List<ItemData>, WorkstationRecipe> dictionary = new Dictionary<List<ItemData>, WorkstationRecipe>();
    foreach (WorkstationRecipe workstationRecipe in this._recipes)
      dictionary[new List<ItemData>((IEnumerable<ItemData>) workstationRecipe._requiredItems)] = workstationRecipe;
    // Each item is struck from every recipe's working copy that holds it, and the first copy left
    // empty returns its recipe. One item can therefore count toward several recipes. An empty
    // collection, or no completed copy, gives null.
    foreach (ItemData itemData in collection)
    {
      foreach (List<ItemData> key in dictionary.Keys)
      {
        if (key.Contains(itemData))
          key.Remove(itemData);
        if (key.Count <= 0)
          return dictionary[key];
      }
    }
    return (WorkstationRecipe) null;
  }
}
