/*
 * Each time it is enabled, activates exactly one of two objects depending on whether
 * PlatformManager reports an active user.
 */
using UnityEngine;

public class ToggleWhenUserActive : MonoBehaviour
{
    public GameObject _enableIfActive;
    public GameObject _enableIfInactive;

    private void OnEnable()
    {
        _enableIfActive.SetActive(PlatformManager.Instance.HasActiveUser());
        _enableIfInactive.SetActive(!PlatformManager.Instance.HasActiveUser());
    }
}
