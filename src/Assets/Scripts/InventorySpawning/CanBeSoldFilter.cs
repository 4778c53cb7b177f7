/*
 * Keeps or drops item stacks by whether their item can be sold. A null stack, or a stack with no
 * item, counts as unsellable, so InverseFilter keeps it.
 */
using System.Collections.Generic;

public class CanBeSoldFilter : IFilterer<ItemStack>
{
    public void Filter(List<ItemStack> itemsToFilter)
    {
        itemsToFilter.RemoveAll(p => !Pass(p));
    }

    public void InverseFilter(List<ItemStack> itemsToFilter)
    {
        itemsToFilter.RemoveAll(p => Pass(p));
    }

    public bool Pass(ItemStack item)
    {
        return item != null && item.Item != null && item.Item.canBeSold;
    }
}
