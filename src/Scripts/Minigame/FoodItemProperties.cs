/*
 * Per-food cooking values: cook time, fill value and whether quantity changes the cook time.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "FoodItemProperties", menuName = "Cylevo/Item/FoodItemProperties")]
public class FoodItemProperties : ScriptableObject
{
    public bool ignoreQuantityTimeModifer = false;

    public float cookTime = 6.0f;
    public float fillValue = 10.0f;
}
