/*
 * Decides which item stacks may go into a cooking slot alongside a given item. A stack passes if
 * it is the same item and more still fits. Otherwise it must share none of the item's cooking
 * properties and, when a recipe table is given, form a recipe with the item.
 */
using System.Collections.Generic;
using UnityEngine;

public class CookingPropertiesFilter : IFilterer<ItemStack>
{
    private List<CookingProperty> _forbiddenProperties = new List<CookingProperty>();
    private ItemData _item;
    private bool _itemAtMaxCapacity;

    private List<RecipeKnowledge> _possibleRecipes;
    private List<ItemData> _recipeItems;
    private bool _checkRecipe;

    public CookingPropertiesFilter(ItemData item, bool itemAtMaxCapacity, RecipeTable recipeTable)
    {
        // The item must carry CookingProperties; its own properties become the ones other stacks
        // may not have.
        _forbiddenProperties.AddRange(item.GetData<CookingProperties>().properties);
        _item = item;
        _itemAtMaxCapacity = itemAtMaxCapacity;
        if (recipeTable != null)
        {
            _possibleRecipes = recipeTable.GetRecipesMadeWith(item);
            // Reused two-slot ingredient list: slot 0 is the item, slot 1 is overwritten with each
            // candidate in Pass.
            _recipeItems = new List<ItemData>() { _item, null };
            _checkRecipe = true;
        }
        else
        {
            _checkRecipe = false;
        }
        
    }

    public void Filter(List<ItemStack> items)
    {
        // Failing stacks are collected first and removed afterward so removals do not shift the
        // index loop mid-walk.
        List<ItemStack> toRemove = new List<ItemStack>();
        for (int i = 0; i < items.Count; ++i)
        {
            ItemStack stack = items[i];
            if (!Pass(stack))
            {
                toRemove.Add(stack);
            }
        }
        foreach (ItemStack stack in toRemove)
        {
            items.Remove(stack);
        }
    }
    public void InverseFilter(List<ItemStack> items)
    {
        // Mirror of Filter: keeps only the stacks Pass rejects.
        List<ItemStack> toRemove = new List<ItemStack>();
        for (int i = 0; i < items.Count; ++i)
        {
            ItemStack stack = items[i];
            if (Pass(stack))
            {
                toRemove.Add(stack);
            }
        }
        foreach (ItemStack stack in toRemove)
        {
            items.Remove(stack);
        }
    }

    public bool Pass(ItemStack stack)
    {
        if (!_itemAtMaxCapacity && stack.Item == _item)
        {
            return true;
        }
        CookingProperties properties = stack.Item.GetData<CookingProperties>();
        if (properties != null)
        {
            foreach (CookingProperty property in _forbiddenProperties)
            {
                if (properties.properties.Contains(property))
                {
                    return false;
                }
            }
        }

        if (_checkRecipe)
        {
            // Then we check if combining the food cause a failure
            if (!_item.IsProperty(ItemProperty.ALLOW_COOKING_FAILURE) && !stack.Item.IsProperty(ItemProperty.ALLOW_COOKING_FAILURE))
            {
                bool failure = false;
                foreach (RecipeKnowledge kwlg in _possibleRecipes)
                {
                    _recipeItems[1] = stack.Item;
                    if (kwlg.CanCraft(_recipeItems))
                    {
                        failure = true;
                        break;
                    }
                }

                if (!failure)
                {
                    return false;
                }
            }
        }

        return true;
    }
}
