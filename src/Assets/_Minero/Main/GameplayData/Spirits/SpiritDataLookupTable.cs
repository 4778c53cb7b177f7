/*
 * A lookup table of SpiritData assets stored under the "SpiritData" directory, keyed by spirit
 * type.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Spirit/SpiritDataLookupTable", order = 2)]
public class SpiritDataLookupTable : DataLookupTable<SpiritData>
{
    private static string SPIRIT_DATA_DIRECTORY = "SpiritData";

    #region Path Utility

    protected override string GetDirectoryName()
    {
        return SPIRIT_DATA_DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        return DATA_DIRECTORY_PATH + SPIRIT_DATA_DIRECTORY;
    }

    #endregion

    #region Override Functions

    /// <summary>
    /// The spirit type enum is widened to long to serve as the table key.
    /// </summary>
    protected override long GetKey(SpiritData data)
    {
        return (long)data.general._type;
    }

    #endregion
}
