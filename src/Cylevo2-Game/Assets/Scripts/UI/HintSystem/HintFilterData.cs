/*
 * Asset holding a single hint filter category.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HintFilterData", menuName = "Cylevo/Hints/HintFilterData", order = 0)]
public class HintFilterData : ScriptableObject
{
    public HintFilterCategory filterCategory;
}
