/*
 * Subscribes in AwakeSetupLoading to the save manager's before-save and load-complete events, and
 * releases them in OnDestroy. Every load goes through Load, which fetches this object's bytes by
 * its ID. Load then calls Deserialize, or NewSerializable when there is nothing stored, and
 * afterwards signals completion through isLoaded, OnLoaded and Loaded.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

// A component whose state is kept in the current save game under its serialization ID: it loads on Awake
// (a frame later for IDelayedLoadingSerializableObject) and when a save game is loaded, and saves before each save.
public abstract class SerializableObject : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Guards against subscribing twice, since AwakeSetupLoading runs from Awake and again from
    /// CheckDependenciesThenLoad.
    /// </summary>
    private bool _isRegistered;

    public bool isLoaded { get; private set; }

    public event Action Loaded;

    protected virtual void Awake()
    {
        AwakeSetupLoading();
    }

    protected virtual void AwakeSetupLoading()
    {
        if (!_isRegistered)
        {
            SaveManager.GetInstance().BeforeSaveGame += Save;
            SaveManager.GetInstance().SaveGameLoadingComplete += OnSaveGameLoaded;
            _isRegistered = true;
        }

        // A coroutine cannot start on an inactive GameObject, so an inactive object loads
        // immediately instead.
        if (this is IDelayedLoadingSerializableObject && gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayedLoad());
        }
        else
        {
            Load();
        }
    }

    protected virtual void OnDestroy()
    {
        if (_isRegistered)
        {
            SaveManager.GetInstance().BeforeSaveGame -= Save;
            SaveManager.GetInstance().SaveGameLoadingComplete -= OnSaveGameLoaded;
            _isRegistered = false;
        }
    }

    private IEnumerator DelayedLoad()
    {
        yield return null;
        Load();
    }

    private void OnSaveGameLoaded(int index)
    {
        Load();
    }

    public string GetSerializationID()
    {
        SerializationID id = GetComponent<SerializationID>();
        if (id != null)
        {
            return id.GetSerializationID();
        }

        // The fallback is never empty. An object "Boat" under "World" in scene "Main" with type
        // Hull gives "Main:World/Boat/Hull". Empty-ID checks therefore matter only for a
        // SerializationID component.
        StringBuilder path = new StringBuilder(GetType().Name);
        for (Transform t = transform; t != null; t = t.parent)
        {
            path.Insert(0, t.name + "/");
        }
        return gameObject.scene.name + ":" + path;
    }

    public virtual void Save()
    {
        string id = GetSerializationID();
        if (!string.IsNullOrEmpty(id))
        {
            SaveManager.GetInstance().CurrentSaveGame.UpdateSavableObjectData(id, Serialize());
        }
    }

    // Loads again once the serialization ID is known (e.g. set after the object was instantiated).
    public void CheckDependenciesThenLoad()
    {
        if (string.IsNullOrEmpty(GetSerializationID()))
        {
            return;
        }
        // Once registered, the object only needs to reload; otherwise the full setup also
        // subscribes it.
        if (_isRegistered)
        {
            Load();
        }
        else
        {
            AwakeSetupLoading();
        }
    }

    public void DeleteSaveData()
    {
        string id = GetSerializationID();
        if (!string.IsNullOrEmpty(id))
        {
            SaveManager.GetInstance().CurrentSaveGame.DeleteSavableObjectData(id);
        }
    }

    protected virtual void Load()
    {
        string id = GetSerializationID();
        // An empty ID, missing data or zero-length data all lead to NewSerializable.
        byte[] data = string.IsNullOrEmpty(id) ? null : SaveManager.GetInstance().CurrentSaveGame.GetSavableObjectData(id);
        if (data != null && data.Length > 0)
        {
            Deserialize(data);
        }
        else
        {
            NewSerializable();
        }
        // isLoaded is set before the hooks run, so handlers already see it as true.
        isLoaded = true;
        OnLoaded();
        Loaded?.Invoke();
    }

    protected virtual void OnLoaded()
    {
    }

    public abstract byte[] Serialize();

    public abstract void Deserialize(byte[] data);

    public abstract void NewSerializable();
}
