/*
 * Lookup table of MoodBuffData assets keyed by their hashed _id, with the directory name MoodBuff
 * appended to the base data directory path.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Cylevo/Spirit/MoodBuffLookupTable", order = 3)]
public class MoodBuffLookupTable : DataLookupTable<MoodBuffData>
{
    static string ITEM_DATA_DIRECTORY = "MoodBuff";

    protected override string GetDirectoryName()
    {
        return ITEM_DATA_DIRECTORY;
    }

    protected override string GetDirectoryPath()
    {
        return DATA_DIRECTORY_PATH + ITEM_DATA_DIRECTORY;
    }

    protected override long GetKey(MoodBuffData moodBuff)
    {
        return moodBuff._id;
    }
}
