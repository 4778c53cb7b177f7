// Additional item data: the items a build-mode component costs.
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/ComponentCost", order = 1)]
public class ComponentCost : ScriptableObject
{
    public List<ItemStack> _itemRequirements = new List<ItemStack>();
}
