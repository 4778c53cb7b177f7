/*
 * Base asset type that returns a tuning number for a string id.
 */
using UnityEngine;

public abstract class AbstractBalanceData : ScriptableObject
{
    public abstract float GetValue(string id);
}
