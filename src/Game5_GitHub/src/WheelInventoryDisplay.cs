using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Alternative display for circular inventories.
/// Not implemented yet.
/// </summary>
public class WheelInventoryDisplay : BaseInventoryDisplay
{
}
