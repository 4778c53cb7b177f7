/*
 * Switch whose on/off state is saved and restored through ISerializable. isInitialized makes
 * base.Start run once: Start runs it only if no save had already marked the switch initialized,
 * and Deserialize applies a saved state instead. NewSerializable reruns it only for an already
 * initialized switch.
 */
using UnityEngine;

[RequireComponent(typeof(SaveISerializable))]
public class PersistentSwitch : BaseSwitch, ISerializable
{
    private bool isInitialized = false;

    public void NewSerializable()
    {
        if (isInitialized)
        {
            base.Start();
        }
    }

    public byte[] Serialize()
    {
        return DataSerializer.Serialize(new PersistentSwitchSaveState
        {
            _switchState = _isActive,
            _initialized = isInitialized
        });
    }

    public void Deserialize(byte[] data)
    {
        PersistentSwitchSaveState state = DataSerializer.Deserialize<PersistentSwitchSaveState>(data);
        if (state._initialized)
        {
            if (state._switchState)
            {
                TurnOn();
                _isActive = true;
            }
            else
            {
                TurnOff();
                _isActive = false;
            }
        }
        // The OR keeps an already initialized switch initialized even if the loaded data says it
        // was not.
        isInitialized |= state._initialized;
    }

    protected override void Start()
    {
        if (!isInitialized)
        {
            isInitialized = true;
            base.Start();
        }
    }

    void Reset()
    {
        GetComponent<SaveISerializable>()._target = this;
    }
}
