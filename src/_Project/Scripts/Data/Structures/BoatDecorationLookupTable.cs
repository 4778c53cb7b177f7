// Lookup table of every BoatStructureDecorationKnowledge asset, keyed as DataManager looks them up.
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatDecorationLookupTable", order = 1)]
public class BoatDecorationLookupTable : DataLookupTable<BoatStructureDecorationKnowledge>
{
    protected override string GetDirectoryName()
    {
        return DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        // DIRECTORY is appended with no separator of its own.
        return DATA_DIRECTORY_PATH + DIRECTORY;
    }

    protected override long GetKey(BoatStructureDecorationKnowledge data)
    {
        // Keys a decoration by a long hash of its asset name, so renaming the asset changes its
        // key, and two same-named assets share one key.
        return HashUtility.LongHash(data.name);
    }

    private static string DIRECTORY = "BoatDecorationData";
}
