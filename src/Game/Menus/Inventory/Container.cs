using UnityEngine;

// An inventory whose stacks hold at most _maxStackSize items each (hoppers, feeding boxes, furnaces).
public class Container : Inventory
{
    public int _maxStackSize = 99;

    public override bool AddItem(ItemData item, int quantity = 1, bool isInitialization = false)
    {
        if (quantity > 0)
        {
            quantity = Mathf.Min(quantity, _maxStackSize - GetItemCount(item));
            if (quantity <= 0)
            {
                return false;
            }
        }
        return base.AddItem(item, quantity, isInitialization);
    }
}
