/*
 * Orders knowledge by discovery timestamp, earliest first. A Timestamp of -1 means there is no
 * saved entry, so those items sort after every discovered one and compare equal among themselves.
 */
using System.Collections.Generic;

public class KnowledgeComparer : IComparer<Knowledge>
{
    public int Compare(Knowledge x, Knowledge y)
    {
        int returnValue = 0;

        float timestampX = x.Timestamp;
        float timestampY = y.Timestamp;

        if (timestampX < 0 && y.Timestamp < 0)
        {
            returnValue = 0;
        }
        else if (timestampX < 0 && timestampY >= 0)
        {
            returnValue = 1;
        }
        else if (timestampX >= 0 && timestampY < 0)
        {
            returnValue = -1;
        }
        else if (timestampX < timestampY)
        {
            returnValue = -1;
        }
        else if (timestampX > timestampY)
        {
            returnValue = 1;
        }

        return returnValue;
    }
}
