/*
 * Filters item stacks by category. Filter keeps only stacks whose item category equals the given
 * one, and InverseFilter removes exactly those.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemStackCategoryFilter : IFilterer<ItemStack>
{
    private Category _filterCategory;

    public ItemStackCategoryFilter(Category category)
    {
        _filterCategory = category;
    }

    public void Filter(List<ItemStack> itemsToFilter)
    {
        // Removals are collected first, because removing from a List during foreach throws
        // InvalidOperationException.
        List<ItemStack> itemsToRemove = new List<ItemStack>();

        foreach (ItemStack stack in itemsToFilter)
        {
            if (!Pass(stack))
            {
                itemsToRemove.Add(stack);
            }
        }
        foreach (ItemStack stack in itemsToRemove)
        {
            itemsToFilter.Remove(stack);
        }
    }

    public void InverseFilter(List<ItemStack> itemsToFilter)
    {
        List<ItemStack> itemsToRemove = new List<ItemStack>();

        foreach (ItemStack stack in itemsToFilter)
        {
            if (Pass(stack))
            {
                itemsToRemove.Add(stack);
            }
        }
        foreach (ItemStack stack in itemsToRemove)
        {
            itemsToFilter.Remove(stack);
        }
    }

    public bool Pass(ItemStack stack)
    {
        // With a null filter category, only stacks with no item or an uncategorised item pass.
        return stack.GetCategory() == _filterCategory;
    }
}
