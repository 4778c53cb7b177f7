using UnityEngine;
using TMPro;
using UnityEngine.UI;


/// <summary>
/// A InventoryDisplay where the elements are arranged in a grid
/// </summary>
public class GridInventoryDisplay : BaseInventoryDisplay
{
}
