// Used to check if a HintData belongs to the filter category provided by some code
public class HintFilter
{
    public static bool AnyFlagInCommon(HintFilterCategory activefilters, HintFilterCategory flag)
    {
        // Converting to ulong works for any underlying enum type. A result of zero means no shared
        // bit.
        return (System.Convert.ToUInt64(activefilters) & System.Convert.ToUInt64(flag)) != 0;
    }
}
