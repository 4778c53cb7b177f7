/*
 * Lookup table of boat structure data assets stored in the BoatStructureData folder, keyed by a
 * long hash of each asset's scene name.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatStructureDataLookupTable", order = 1)]
public class BoatStructureLookupTable : DataLookupTable<BoatStructureData>
{
    protected override string GetDirectoryName()
    {
        return BOAT_STRUCTURE_DATA_DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        return DATA_DIRECTORY_PATH + BOAT_STRUCTURE_DATA_DIRECTORY;
    }

    protected override long GetKey(BoatStructureData data)
    {
        // Two assets that point at the same scene get the same key.
        return HashUtility.LongHash(data.scene.Name);
    }

    private static string BOAT_STRUCTURE_DATA_DIRECTORY = "BoatStructureData";
}
