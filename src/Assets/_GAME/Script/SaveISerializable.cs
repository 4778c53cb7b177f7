/*
 * Adapter that casts the assigned MonoBehaviour to ISerializable in Awake, before the base Awake
 * runs, and forwards Serialize, Deserialize and NewSerializable to it; OnValidate clears a target
 * that does not implement the interface.
 */
using UnityEngine;

public class SaveISerializable : SerializableObject
{
    public MonoBehaviour _target;
    private ISerializable _castedTarget;

    protected override void Awake()
    {
        _castedTarget = (ISerializable)_target;
        base.Awake();
    }

    public override void Deserialize(byte[] data)
    {
        _castedTarget.Deserialize(data);
    }

    public override void NewSerializable()
    {
        _castedTarget.NewSerializable();
    }

    public override byte[] Serialize()
    {
        return _castedTarget.Serialize();
    }

    void OnValidate()
    {
        if (!(_target is ISerializable) && _target != null)
        {
            _target = null;
        }
    }
}
