/// <summary>
/// Lookup table of resource display assets kept in the MapResourceDisplay folder. The folder path
/// appends that name to the shared data path, and each asset is keyed by a long hash of its name.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Map/ResourceDisplayLookupTable", order = 3)]
public class ResourceDisplayLookupTable : DataLookupTable<ResourceDisplayData>
{
    static private string ITEM_DATA_DIRECTORY = "MapResourceDisplay";


    protected override string GetDirectoryName()
    {
        return ITEM_DATA_DIRECTORY;
    }
    protected override string GetDirectoryPath()
    {
        return DataLookupTable<ResourceDisplayData>.DATA_DIRECTORY_PATH + ITEM_DATA_DIRECTORY;
    }

    /// <summary>
    /// The key is derived from the asset name, so renaming an asset changes its key.
    /// </summary>
    protected override long GetKey(ResourceDisplayData resourceDisplayData)
    {
        return HashUtility.LongHash(resourceDisplayData.name);
    }
}
