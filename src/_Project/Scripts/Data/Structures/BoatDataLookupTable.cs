// Lookup table of every BoatData asset, keyed as DataManager looks them up.
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Structures/BoatDataLookupTable", order = 1)]
public class BoatDataLookupTable : DataLookupTable<BoatData>
{
    protected override string GetDirectoryName()
    {
        return DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        return DATA_DIRECTORY_PATH + DIRECTORY;
    }

    protected override long GetKey(BoatData data)
    {
        return (long)data.type;
    }

    private static string DIRECTORY = "BoatData";
}
