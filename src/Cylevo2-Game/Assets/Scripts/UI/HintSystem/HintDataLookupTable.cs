/*
 * Lookup table of hint assets stored under DATA_DIRECTORY_PATH plus HintData, keyed by each hint's
 * type as an integer, the same key DynamicHintSystem uses.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HintDataLookupTable", menuName = "Cylevo/Hints/HintDataLookupTable", order = 1)]
public class HintDataLookupTable : DataLookupTable<HintData>
{
    static string HINT_DATA_DIRECTORY = "HintData";
    
    protected override string GetDirectoryName()
    {
        return HINT_DATA_DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        return DATA_DIRECTORY_PATH + HINT_DATA_DIRECTORY;
    }

    protected override long GetKey(HintData data)
    {
        return (int) data.type;
    }
}
