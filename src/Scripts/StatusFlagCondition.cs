// A status flag a spirit must have (FlagState.COMPLETE) or lack (FlagState.INCOMPLETE).
using System;

[Serializable]
public class StatusFlagCondition
{
    public StatusFlag flag;
    public FlagState state;
}
