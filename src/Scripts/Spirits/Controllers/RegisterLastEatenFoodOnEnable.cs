/*
 * Records a configured food item as eaten by a chosen spirit each time this object is enabled;
 * Reset fills the spirit type from a parent SpiritManager.
 */
using UnityEngine;

public class RegisterLastEatenFoodOnEnable : MonoBehaviour
{
    public SpiritType _spirit;
    public ItemData _foodItem;

    void Reset ()
    {
        SpiritManager manager = GetComponentInParent<SpiritManager>();
        if (manager)
        {
            _spirit = manager._type;
        }
    }

    void OnEnable()
    {
        SpiritsStateManager.GetInstance().GetSpiritState(_spirit).RegisterEatenFood(_foodItem);
    }
}
