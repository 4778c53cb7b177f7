using UnityEngine;

/// <summary>
/// Returns null as the sub ID for every object and ignores any value set.
/// </summary>
public class DontSaveID : SerializationID
{
    public override string GetSubID()
    {
        return null;
    }

    public override void SetSubID(string value)
    {
    }
}
