/*
 * Keys each recipe by the long hash of its asset name, the same hash DataManager.GetRecipeData
 * applies to a name, and points the base table at the cooking balance-data folder.
 */
using UnityEngine;

/// <summary>
/// Contains the name-to-ScriptableObject lookup table of the RecipeData. 
/// </summary>
[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Item/RecipeDataLookupTable", order = 2)]
public class RecipeLookupTable : DataLookupTable<RecipeKnowledge>
{
    private static string RECIPE_DATA_DIRECTORY = "Cooking";
    protected override string GetDirectoryName()
    {
        return RECIPE_DATA_DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        return "Assets/Cylevo/Data/BalanceData/Minigame/" + RECIPE_DATA_DIRECTORY;
    }

    protected override long GetKey(RecipeKnowledge data)
    {
        return HashUtility.LongHash(data.name);
    }
}
