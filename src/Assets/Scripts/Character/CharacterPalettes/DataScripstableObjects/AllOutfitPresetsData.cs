/*
 * Editor-creatable asset that holds the list of every base outfit preset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AllOutfitPresetsData", menuName = "Cylevo/CharacterPalettes/AllOutfitPresetsData", order = 0)]
public class AllOutfitPresetsData : ScriptableObject
{
    /// <summary>
    /// New assets start with an empty list, not null.
    /// </summary>
    public List<BaseOutfitPresetData> _allOutfitsPresets = new List<BaseOutfitPresetData>();

}
