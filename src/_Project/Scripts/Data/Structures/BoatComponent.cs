// A piece placed on the boat: saves where it stands (and a zipline's link) under its ID, and is known to the BoatManager while enabled.
using System;
using UnityEngine;

public class BoatComponent : SerializableObject
{
    /// <summary>
    /// Saved form of a component: local x and y plus the zipline link. z is not saved, so loading
    /// keeps the object's current z.
    /// </summary>
    [Serializable]
    private struct SavedComponent
    {
        public float x;
        public float y;
        public AutomaticZipline.Link zipline;
    }

    public string originalScene;
    public float _positionX;
    public float _positionY;

    private SerializationID _idComponent;
    /// <summary>
    /// Null until set. While it is null, Serialize saves the current local position.
    /// </summary>
    private Vector3? _lastValidPosition;

    public SerializationID IDComponent
    {
        get
        {
            // Cached after the first lookup. It stays null, and is looked up again on each get,
            // while the object has no SerializationID.
            if (_idComponent == null)
            {
                _idComponent = GetComponent<SerializationID>();
            }
            return _idComponent;
        }
    }

    protected override void Awake()
    {
        originalScene = gameObject.scene.name;
        // Without a SerializationID, a RuntimeID is added and cached before base.Awake runs.
        if (IDComponent == null)
        {
            _idComponent = gameObject.AddComponent<RuntimeID>();
        }
        base.Awake();
    }

    protected virtual void OnEnable()
    {
        // If there is no BoatManager at that moment, the component is simply not registered.
        if (GameUtil.BoatManager != null)
        {
            GameUtil.BoatManager.AddActiveComponent(this);
        }
    }

    protected virtual void OnDisable()
    {
        if (GameUtil.BoatManager != null)
        {
            GameUtil.BoatManager.RemoveActiveComponent(this);
        }
    }

    public void SetLastValidPosition(Vector3 position)
    {
        _lastValidPosition = position;
    }

    public override byte[] Serialize()
    {
        // Saves the last valid position, not the current one: with (2, 1) stored and the object
        // dragged to (5, 3), x 2 and y 1 are saved.
        Vector3 position = _lastValidPosition ?? transform.localPosition;
        BoatStructure structure = this as BoatStructure;
        // Only a BoatStructure can carry a zipline; other components save a null link.
        AutomaticZipline zipline = structure != null ? structure._automaticZipline : null;
        return DataSerializer.Serialize(new SavedComponent { x = position.x, y = position.y, zipline = zipline != null ? zipline.LinkedZipline : null });
    }

    public override void Deserialize(byte[] data)
    {
        SavedComponent saved = DataSerializer.Deserialize<SavedComponent>(data);
        _positionX = saved.x;
        _positionY = saved.y;
        transform.localPosition = new Vector3(saved.x, saved.y, transform.localPosition.z);
        _lastValidPosition = transform.localPosition;

        BoatStructure structure = this as BoatStructure;
        // A saved null link leaves the zipline's current link untouched.
        if (structure != null && structure._automaticZipline != null && saved.zipline != null)
        {
            structure._automaticZipline.LinkedZipline = saved.zipline;
        }
    }

    public override void NewSerializable()
    {
    }
}
