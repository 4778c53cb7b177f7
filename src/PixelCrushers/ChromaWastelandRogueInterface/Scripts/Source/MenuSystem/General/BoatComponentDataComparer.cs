// Orders the build menu's entries: known ones first, then the cheaper, then by name; empty slots last.
using System.Collections.Generic;

public class BoatComponentDataComparer : IComparer<BoatComponentData>
{
    public int Compare(BoatComponentData a, BoatComponentData b)
    {
        if (a == b)
        {
            return 0;
        }
        if (a == null || b == null)
        {
            return a == null ? 1 : -1;
        }
        int result = (a.Status == BoatComponentData.ComponentStatus.Unknown).CompareTo(b.Status == BoatComponentData.ComponentStatus.Unknown);
        if (result == 0)
        {
            result = a.GetGlimCost().CompareTo(b.GetGlimCost());
        }
        return result != 0 ? result : string.CompareOrdinal(a.name, b.name);
    }
}
