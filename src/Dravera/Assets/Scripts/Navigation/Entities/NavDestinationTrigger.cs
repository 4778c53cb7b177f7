/*
 * Exposes a NavDestination as a map info trigger. Info, visibility, selection and highlight calls
 * are all forwarded to that destination. It always snaps to the destination's transform and
 * requires no idle time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NavDestinationTrigger : MonoBehaviour, INavMapInfoTrigger
{
    public NavDestination _destination;
    public NavDestinationTriggerType _triggerType = NavDestinationTriggerType.STANDARD;

    #region INavMapInfoTrigger

    public MapInfo GetMapInfo()
    {
        return _destination._displayBoxInfo;
    }

    public bool HasVisibility(NavVisibility visibility)
    {
        return _destination.HasVisibility(visibility);
    }

    public Transform GetSnapTransform()
    {
        return _destination.transform;
    }

    public bool IsSnapping()
    {
        return true;
    }

    public void ToggleSelectedGameObject(bool isOn)
    {
        _destination._selectedGameObject.SetActive(isOn);
    }

    public void Select()
    {
        _destination.Select();
    }

    public bool CanShow()
    {
        // Non-standard trigger types never show, and standard ones show only once the destination
        // is at least UNSEEN.
        return _triggerType == NavDestinationTriggerType.STANDARD && _destination.HasAnyVisbility();
    }

    public IEnumerator<SavedMapInfoLink> GetMapInfoLinks()
    {
        // Links are looked up in the current save by the destination's scene name.
        return SaveManager.GetInstance().CurrentSaveGame.GetMapInfoLinks(_destination._destinationScene.Name);
    }

    public float GetRequiredIdleTime()
    {
        return 0;
    }

    #endregion
}
