using UnityEngine;

/// <summary>
/// Holds references to all the lookup tables to be used across the game.
/// </summary>
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Reference to the central data lookup table for all items.
    /// </summary>
    [SerializeField]
    public ItemDataLookupTable _itemDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all recipes.
    /// </summary>
    [SerializeField]
    public RecipeLookupTable _recipeDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all spirits.
    /// </summary>
    [SerializeField]
    public SpiritDataLookupTable _spiritDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all boats.
    /// </summary>
    [SerializeField]
    public BoatDataLookupTable _boatDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all boat structures in game scenes.
    /// </summary>
    [SerializeField]
    public BoatStructureLookupTable _boatStructureDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all boat buildings.
    /// </summary>
    [SerializeField]
    public BoatBuildingLookupTable _boatBuildingDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all boat decorations.
    /// </summary>
    [SerializeField]
    public BoatDecorationLookupTable _boatDecorationDataTable;
    /// <summary>
    /// Reference to the central data lookup table for all hints.
    /// </summary>
    [SerializeField]
    public HintDataLookupTable _hintDataLookupTable;
    /// <summary>
    /// Reference to the central data lookup table for all daily quests.
    /// </summary>
    [SerializeField]
    public MonkeyQuestLookupTable _monkeyQuestLookupTable;
    /// <summary>
    /// Reference to the central data lookup table for all mood buffs.
    /// </summary>
    [SerializeField]
    public MoodBuffLookupTable _moodBuffLookupTable;
    /// <summary>
    /// Reference to the central data lookup table for all resource display info.
    /// </summary>
    [SerializeField]
    public ResourceDisplayLookupTable _resourceDisplayLookupTable;
    /// <summary>
    /// Registers this instance as GameUtil.DataManager, and a DataManager that wakes later replaces
    /// it. Until this runs, CraftingTransformation.OnAfterDeserialize cannot look its recipe up
    /// again.
    /// </summary>
    private void Awake()
    {
        GameUtil.DataManager = this;
    }
    /// <summary>
    /// Gets the <see cref="ItemData"/> using the item's name as the key.
    /// </summary>
    public ItemData GetItemData(string name)
    {
        // The name is hashed with HashUtility.LongHash, so it must give the key the table stored.
        // RecipeLookupTable, for example, keys recipes by LongHash of the asset name.
        return _itemDataTable.GetData(HashUtility.LongHash(name));
    }
    /// <summary>
    /// Gets the <see cref="ItemData"/> using the item's name hash as the key.
    /// </summary>
    public ItemData GetItemData(long itemNameHash)
    {
        // For callers that already hold the LongHash value, so the name is not hashed again.
        return _itemDataTable.GetData(itemNameHash);
    }
    /// <summary>
    /// Gets the <see cref="RecipeKnowledge"/> using the recipe's name as the key.
    /// </summary>
    public RecipeKnowledge GetRecipeData(string name)
    {
        return _recipeDataTable.GetData(HashUtility.LongHash(name));
    }
    /// <summary>
    /// Gets the <see cref="SpiritData"/> using the <paramref name="type"/> as the key.
    /// </summary>
    public SpiritData GetSpiritData(SpiritType type)
    {
        // Enum keys are passed as their int value, so renumbering SpiritType changes which entry
        // is found.
        return _spiritDataTable.GetData((int)type);
    }
    /// <summary>
    /// Gets the <see cref="BoatData"/> using the <paramref name="type"/> as the key.
    /// </summary>
    public BoatData GetBoatData(BoatType type)
    {
        // Keyed by the int value of BoatType, so the table must use the same numbering.
        return _boatDataTable.GetData((int)type);
    }
    /// <summary>
    /// Gets the <see cref="BoatStructureData"/> using the scene name as the key.
    /// </summary>
    public BoatStructureData GetBoatStructureData(string sceneName)
    {
        // Keyed by the scene name's hash, so renaming a scene stops the lookup from matching its
        // entry.
        return _boatStructureDataTable.GetData(HashUtility.LongHash(sceneName));
    }
    /// <summary>
    /// Gets the <see cref="BoatBuildingData"/> using the scene name as the key.
    /// </summary>
    public BoatBuildingData GetBoatBuildingData(string sceneName)
    {
        return _boatBuildingDataTable.GetData(HashUtility.LongHash(sceneName));
    }
    /// <summary>
    /// Gets the <see cref="BoatStructureDecorationKnowledge"/> using the decoration name as the key.
    /// </summary>
    public BoatStructureDecorationKnowledge GetBoatDecorationData(string decorationName)
    {
        return _boatDecorationDataTable.GetData(HashUtility.LongHash(decorationName));
    }
    /// <summary>
    /// Gets the <see cref="HintData"/> using the <paramref name="type"/> as the key.
    /// </summary>
    public HintData GetHintData(HintType type)
    {
        // Keyed by the int value of HintType.
        return _hintDataLookupTable.GetData((int)type);
    }
    /// <summary>
    /// Gets the <see cref="DailyQuest"/> using the daily quest name as the key.
    /// </summary>
    public DailyQuest GetDailyQuest(string name)
    {
        return _monkeyQuestLookupTable.GetData(HashUtility.LongHash(name));
    }
    /// <summary>
    /// Gets the <see cref="MoodBuffData"/> using the name hash as the key.
    /// </summary>
    public MoodBuffData GetMoodBuffData(long id)
    {
        // Takes an already hashed id instead of a name, unlike most lookups here.
        return _moodBuffLookupTable.GetData(id); 
    }
    /// <summary>
    /// Gets the <see cref="ResourceDisplayData"/> using the data name as the key.
    /// </summary>
    public ResourceDisplayData GetResourceDisplayData(string name)
    {
        return _resourceDisplayLookupTable.GetData(HashUtility.LongHash(name));
    }

    public void UpdateLookupTables()
    {
    }
}
