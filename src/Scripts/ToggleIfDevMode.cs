/*
 * On each enable, activates _objectsToEnable and deactivates _objectsToDisable when dev mode is
 * on, or when it is off if _checkInverse is set. Otherwise it leaves them untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleIfDevMode : MonoBehaviour
{
    public List<GameObject> _objectsToEnable = new List<GameObject>();
    public List<GameObject> _objectsToDisable = new List<GameObject>();

    public bool _checkInverse = false;

    private void OnEnable()
    {
        // Equivalent to isDevMode != _checkInverse.
        if((!_checkInverse && PlatformManager.Instance.isDevMode) || (_checkInverse && !PlatformManager.Instance.isDevMode))
        {
            foreach (GameObject enablingObject in _objectsToEnable)
            {
                enablingObject.SetActive(true);
            }
            foreach (GameObject disablingObject in _objectsToDisable)
            {
                disablingObject.SetActive(false);
            }
        }
    }
}
