/*
 * Builds hierarchical string IDs. Each subclass provides a sub ID, and with _isCompoundID the full
 * ID puts the nearest ancestor's full ID in front, joined by ">>>". Example: sub IDs A, B and C
 * down a hierarchy give "A>>>B>>>C". A static registry shared by all instances collects sub IDs,
 * so GenerateUniqueID can avoid reusing one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

[DisallowMultipleComponent]
[ExecuteInEditMode]
public abstract class SerializationID : MonoBehaviour
{
    protected static HashSet<string> Registry = new HashSet<string>();

    [Tooltip("When checked, the final ID will be a concatination of the parentID with this component's subID")]
    public bool _isCompoundID = true;

    [FormerlySerializedAs("_compoundID")]
    public SerializationID _parentID;
	bool _isInitialized = false;

    public abstract string GetSubID();
    public abstract void SetSubID(string value);

	protected virtual void Awake()
	{
		TryInitialize();
	}
	void TryInitialize()
	{
		// Runs once per instance. GetSerializationID also calls it in play mode, so an ID read
		// before Awake still has its parent resolved.
		if(!_isInitialized)
		{
			if(!string.IsNullOrEmpty(GetSubID()))
			{
				Registry.Add(GetSubID());
			}
			if(transform.parent != null)
			{
				// Searching from the parent skips this component and finds the nearest ancestor
				// that has a SerializationID.
				_parentID = transform.parent.gameObject.GetComponentInParent<SerializationID>();
			}
            _isInitialized = true;
        }
	}

	protected virtual void OnValidate()
	{
		if(transform.parent != null)
		{
			var newParentID = transform.parent.gameObject.GetComponentInParent<SerializationID>();
            // Keeps the parent link in step with reparenting while editing.
            if (newParentID != _parentID)
            {
                _parentID = newParentID;
            }
        }
	}

    string GetParentPrefix()
    {
        if (_parentID != null)
        {
            return _parentID.GetSerializationID();
        }
        return "";
    }

    public string GetSerializationID()
    {
        if(Application.isPlaying)
        {
            TryInitialize();
        }

		string serializationID = "";
		string subID = GetSubID();

        if (string.IsNullOrEmpty(subID))
        {
            // An empty sub ID yields an empty ID even when a parent exists; an empty parent ID
            // adds no prefix.
            return "";
        }
		
		if(_isCompoundID)
		{
            string parentPrefix = GetParentPrefix();
			if(!string.IsNullOrEmpty(parentPrefix))
			{
				serializationID = serializationID + parentPrefix + ">>>";
			}
		}

		serializationID = serializationID + subID;

		return serializationID;
    }

	protected void GenerateUniqueID()
	{
		string id = "";
		
		// Combines the scene name with a new GUID, and draws again while the registry already
		// holds the result.
		do {
			id = gameObject.scene.name + "_" + System.Guid.NewGuid().ToString();
		} while(Registry.Contains(id));

		Registry.Add(id);
		SetSubID(id);
	}
}
