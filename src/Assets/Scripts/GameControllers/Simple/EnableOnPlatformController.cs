/*
 * On enable, and only on listed platforms, each non-null target object is activated exactly when
 * the last active Rewired controller's hardware type GUID matches one of the configured joystick
 * maps. On other platforms the objects keep their state. The GUIDs are collected once in Awake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;

public class EnableOnPlatformController : MonoBehaviour
{
    public GameObject[] _gameObjects;
    public PlatformType[] _platforms;
    public HardwareJoystickMap[] _hardwareJoystickMaps;
    private List<Guid> _hardwaresTypeGuid = new List<Guid>();

    private void Awake()
    {
        foreach (HardwareJoystickMap hardwareJoystickMap in this._hardwareJoystickMaps)
        {
            this._hardwaresTypeGuid.Add(hardwareJoystickMap.Guid);
        }
    }

    private void OnEnable()
    {
        if (this._platforms.Contains(GameUtil.GetPlatformType()))
        {
            Guid hardwareTypeGuid = ReInput.controllers.GetLastActiveController().hardwareTypeGuid;
            foreach (GameObject gameObject in this._gameObjects.Where(gameObject => gameObject != null))
            {
                gameObject.SetActive(this._hardwaresTypeGuid.Contains(hardwareTypeGuid));
            }
        }
    }
}
