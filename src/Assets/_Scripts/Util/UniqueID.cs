using System.Collections.Generic;
using UnityEngine;

// Used as a manual object identifier for objects that are dependent on id.
// Useful for tutorialization, quests, hints, etc.

[ExecuteInEditMode]
public class UniqueID : SerializationID, ISerializationCallbackReceiver
{
    /// <summary>
    /// Serialized, so once a copy has been given a new ID it is not regenerated on reload.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int	_cachedInstanceID;

    [SerializeField]
    private string _assignedID = "";

    private string _cachedID = "";

    protected override void Awake()
    {
        base.Awake();

        // Editor logic: must check and see if the cached ID was true so that it doesn't get copied over
        {

            // The duplicate check runs only in the editor. In play mode a new ID is generated only
            // when _assignedID is empty. Resources.FindObjectsOfTypeAll also returns inactive
            // objects and assets.
            int currentID = GetInstanceID();

            // NOTE:
            // when the object has been copy & pasted, it's instanceID is negative(?).
            // when the object has been loaded from a scene, it's instaneID is positive.
            // This script requires you to manually generate objects after copy-pasted instances,
            // so that the code is guaranteed to work at runtime.
            if (currentID < 0 &&
                currentID != _cachedInstanceID &&
                !Application.isPlaying)
            {
                // get all instances in a scene and compare ID
                UniqueID[] instances =
                Resources.FindObjectsOfTypeAll(typeof(UniqueID)) as UniqueID[];

                // we know that we are a duplicated copy when two instanceIDs are the same.
                foreach (UniqueID obj in instances)
                {
                    // Note: srl.transform can't be null,
                    // but if it does, throw error(visible on inspector) and the script stops
                    if (obj.gameObject != gameObject && // if two objects are not the same
                        obj.GetSerializationID() == GetSerializationID())
                    {
                        // then regenerate the copied one.
                        GenerateUniqueID();

                        // Then record this ID so that it will not be regenerated anymore.
                        _cachedInstanceID = currentID;
                    }
                }
            }
            else if (_assignedID == "")
            {
                // Object is assigned it's first id
                GenerateUniqueID();
            }

            // Keeps the cache in step with whatever ID was kept or generated above.
            _cachedID = _assignedID;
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

    public void OnAfterDeserialize() { }

	protected override void OnValidate()
	{
		base.OnValidate();
		// Keeps the cache in step after an inspector edit.
		if (_cachedID != _assignedID)
		{
			_cachedID = _assignedID;
		}
	}

    public void OnBeforeSerialize() { }

    /// <summary>
    /// The old ID is removed from the registry first, so the registry does not keep it after
    /// regeneration.
    /// </summary>
    public void RegenerateID()
    {
        // If ID is already stored, remove it before regenerating
        if (SerializationID.Registry.Contains(_assignedID))
        {
            SerializationID.Registry.Remove(_assignedID);
        }

        GenerateUniqueID();
    }

    private void OnDestroy()
    {
        // The registry entry is released only during play; destroying the object in the editor
        // leaves it.
        if (Application.isPlaying)
        {
            SerializationID.Registry.Remove(_assignedID);
        }
    }

    private bool IsSceneInstance()
    {
        return true;
    }
}
