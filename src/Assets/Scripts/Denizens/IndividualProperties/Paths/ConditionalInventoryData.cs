using UnityEngine;

/// <summary>
/// Conditional for providing alternate InventoryData based on flag
/// </summary>
[System.Serializable]
public struct ConditionalInventoryData
{
    public GameFlag flag;
    public InventoryData inventoryData;
}
