/*
 * Base for item filters: subclasses define Pass, Filter keeps only the stacks that pass, and
 * InverseFilter removes them, both in place.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class BaseItemFilter : ScriptableObject, IFilterer<ItemStack>
{
    public abstract bool Pass(ItemStack item);
    
    public virtual void Filter(List<ItemStack> itemsToFilter)
    {
        itemsToFilter.RemoveAll(p => !Pass(p));
    }

    public virtual void InverseFilter(List<ItemStack> itemsToFilter)
    {
        itemsToFilter.RemoveAll(p => Pass(p));
    }
}
