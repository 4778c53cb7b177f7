/*
 * Gives the object a fresh unique sub ID at Awake. The field is private and not marked for
 * serialization, so Unity does not save it between runs.
 */
using UnityEngine;

public class RuntimeID : SerializationID
{
    string _assignedID = "";

    protected override void Awake()
    {
        base.Awake();
        if(string.IsNullOrEmpty(_assignedID))
        {
            // base.Awake skipped registering the empty ID, so the generated one is registered here
            // instead.
            GenerateUniqueID();
        }
    }

    public override string GetSubID()
    {
        return _assignedID;
    }
    public override void SetSubID(string value)
    {
        _assignedID = value;
    }
}
