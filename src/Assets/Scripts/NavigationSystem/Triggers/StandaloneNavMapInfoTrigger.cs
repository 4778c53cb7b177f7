/*
 * Map info trigger that stands alone rather than coming from navigation data. It is always visible
 * and always shown, and selecting it does nothing. Snapping, the highlight object, idle time and
 * save-based map info links are all configured in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class StandaloneNavMapInfoTrigger : MonoBehaviour, INavMapInfoTrigger
{
    public MapInfo _mapInfo;
    public bool _isSnapping = true;
    public Transform _snapPosition;
    /// <summary>
    /// Read through GetRequiredIdleTime, which converts it to a float.
    /// </summary>
    public BalanceDataProperty _requiredIdleTime;
    public GameObject _selectedGameObject;
    public bool _getMapInfoLinks;
    public string _mapInfoLinkKey;
    [Tooltip("If true, info trigger can also be used to detect if the boat is in the event or nav object")]
    public bool _shareCollider = true;

    /// <summary>
    /// When the component is added or reset in the editor, the object's own transform becomes the
    /// default snap point.
    /// </summary>
    private void Reset()
    {
        _snapPosition = transform;
    }

    public MapInfo GetMapInfo()
    {
        return _mapInfo;
    }

    public bool HasVisibility(NavVisibility visibility)
    {
        return true;
    }

    public bool IsSnapping()
    {
        return _isSnapping;
    }
    /// <summary>
    /// Returns null whenever snapping is off, even if a snap transform is assigned.
    /// </summary>
    public Transform GetSnapTransform()
    {
        if (!_isSnapping)
        {
            return null;
        }
        return _snapPosition;
    }

    public void ToggleSelectedGameObject(bool isOn)
    {
        // The highlight object is optional; without one, this does nothing.
        if (_selectedGameObject)
        {
            _selectedGameObject.SetActive(isOn);
        }
    }

    public void Select()
    {
    }

    public virtual bool CanShow()
    {
        return true;
    }

    /// <summary>
    /// Links are read from the current save under the key, but only when the option is on and the
    /// key is non-empty; otherwise this returns null.
    /// </summary>
    public IEnumerator<SavedMapInfoLink> GetMapInfoLinks()
    {
        if (_getMapInfoLinks && !string.IsNullOrEmpty(_mapInfoLinkKey))
        {
            return SaveManager.GetInstance().CurrentSaveGame.GetMapInfoLinks(_mapInfoLinkKey);
        }
        return null;
    }

    public float GetRequiredIdleTime()
    {
        return _requiredIdleTime;
    }
}
