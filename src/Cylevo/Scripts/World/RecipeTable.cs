/*
 * Holds an ordered list of recipe assets and answers which recipes fit a set of items, alongside
 * the RecipeInput slot matcher and the RecipeStage timing struct that recipes use. Each query
 * hands every recipe a fresh copy made with ToList, so the padding CanCraft may append never
 * reaches the caller's sequence.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Crafting/Recipe Table", order = 1)]
public class RecipeTable : ScriptableObject, IEnumerable<RecipeKnowledge>
{
    public List<RecipeKnowledge> _recipes;

    /// <summary>
    /// List order decides the winner when several recipes fit; returns null when none does.
    /// </summary>
    public RecipeKnowledge GetRecipeFor(IEnumerable<ItemData> items)
    {
        foreach (RecipeKnowledge recipe in this._recipes)
        {
            if (recipe.CanCraft(items.ToList()))
            {
                return recipe;
            }
        }
        return null;
    }
    /// <summary>
    /// Uses the looser HasEnoughToCraft test, so this can include recipes that CanCraft would
    /// reject.
    /// </summary>
    public List<RecipeKnowledge> CraftableRecipes(IEnumerable<ItemData> items)
    {
        List<RecipeKnowledge> result = new List<RecipeKnowledge>();
        foreach (RecipeKnowledge recipe in this._recipes)
        {
            if (recipe.HasEnoughToCraft(items.ToList()))
            {
                result.Add(recipe);
            }
        }
        return result;
    }
    public List<RecipeKnowledge> GetRecipesMadeWith(ItemData item)
    {
        List<RecipeKnowledge> result = new List<RecipeKnowledge>();
        foreach (RecipeKnowledge recipe in this._recipes)
        {
            if (recipe.CanItemBeUsed(item))
            {
                result.Add(recipe);
            }
        }
        return result; 
    }
    public IEnumerator<RecipeKnowledge> GetEnumerator()
    {
        return this._recipes.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}


/// <summary>
/// One ingredient slot: either a fixed list of allowed items or a list of cooking properties, any
/// of which an item may share.
/// </summary>
[System.Serializable]
public class RecipeInput
{
    public string _descriptor;
    public bool useSpecificItem;
    public List<CookingProperty> allowedProperties;
    public List<ItemData> allowedIngredients;

    /// <summary>
    /// Property slots compare enum values as ints and pass on the first shared value; allowed A and
    /// B against an item with C and B passes. Items without cooking data never match a property
    /// slot.
    /// </summary>
    public bool CountsTowards(ItemData item) {
        if (useSpecificItem) {
            return allowedIngredients.Contains(item);
        } else {
            CookingProperties properties = item.GetData<CookingProperties>();
            if (properties != null) {
                List<CookingProperty> itemProperties = properties.properties;
                for (int i = 0; i < allowedProperties.Count; i++) {
                    int allowedProperty = (int)allowedProperties[i];
                    for (int j = 0; j < itemProperties.Count; j++) {
                        if (allowedProperty == (int)itemProperties[j]) {
                            return true;
                        }
                    }
                }
                return false;
            } else {
                return false;
            }
        }
    }
}

/// <summary>
/// Stage timing comes from the override fields when overrideItemTime is set, otherwise from the
/// output item's food properties, defaulting to 1.0 time and no modifier exemption when it has
/// none.
/// </summary>
[System.Serializable]
public struct RecipeStage
{
    public bool overrideItemTime;
    public float timeRequiredOverride;
    public bool ignoreQuantityTimeModiferOverride;
    public ItemData output;

    private FoodItemProperties _foodItemProperties;

    public float timeRequired
    {
        get
        {
            if (overrideItemTime)
            {
                return timeRequiredOverride;
            }
            if (_foodItemProperties == null)
            {
                _foodItemProperties = output.GetData<FoodItemProperties>();
            }

            if (_foodItemProperties == null)
            {
                return 1.0f;
            }

            return _foodItemProperties.cookTime;
        }
    }

    public bool ignoreQuantityTimeModifer
    {
        get
        {
            if (overrideItemTime)
            {
                return ignoreQuantityTimeModiferOverride;
            }
            if (_foodItemProperties == null)
            {
                _foodItemProperties = output.GetData<FoodItemProperties>();
            }

            if (_foodItemProperties == null)
            {
                return false;
            }

            return _foodItemProperties.ignoreQuantityTimeModifer;
        }
    }
}
