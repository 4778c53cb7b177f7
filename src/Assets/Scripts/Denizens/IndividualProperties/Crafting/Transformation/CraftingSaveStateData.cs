using UnityEngine;

/// <summary>
/// Container for all crafting transformation save data, used for both Crafting and Pottery
/// </summary>
[System.Serializable]
public struct CraftingSaveStateData
{
    /// <summary>
    /// the seasonal flower this crafting station uses to trigger crafting transformation
    /// </summary>
    public CraftingTransformation activeTransformation;

    /// <summary>
    /// If the station is turned on or off
    /// </summary>
    public bool on;

    /// <summary>
    /// Used to continue crafting from the last session
    /// </summary>
    public float saveTime;
}
