/*
 * Editor-creatable asset that holds the full list of outfit categories.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AllOutfitCategories", menuName = "Cylevo/CharacterPalettes/AllOutfitCategories", order = 0)]
public class AllOutfitCategories : ScriptableObject
{
    /// <summary>
    /// New assets start with an empty list, not null.
    /// </summary>
    public List<OutfitCategory> _allOutfitCategories = new List<OutfitCategory>();
}
