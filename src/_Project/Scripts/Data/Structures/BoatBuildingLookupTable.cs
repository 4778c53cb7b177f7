// Lookup table of every BoatBuildingData asset, keyed as DataManager looks them up.
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatBuildingLookupTable", order = 1)]
public class BoatBuildingLookupTable : DataLookupTable<BoatBuildingData>
{
    protected override string GetDirectoryName()
    {
        return DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        // DIRECTORY is appended to DATA_DIRECTORY_PATH as it is, so any separator must come from
        // that base path.
        return DATA_DIRECTORY_PATH + DIRECTORY;
    }

    protected override long GetKey(BoatBuildingData data)
    {
        // Keys a building by a long hash of its scene's name, so two assets naming one scene get
        // the same key.
        return HashUtility.LongHash(data.scene.Name);
    }

    private static string DIRECTORY = "BoatBuildingData";
}
