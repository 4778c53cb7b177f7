/*
 * Shows one list of objects in coop mode and another list otherwise, reading GameUtil.CoopMode.
 * The check runs on enable and in Start. Controller connects, disconnects and assignment changes
 * rerun it when _updateWhenControllersChange is set, and unpausing reruns it when
 * _updateWhenUnpause is set.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class EnableIfCoopMode : MonoBehaviour
{
    public bool _updateWhenControllersChange;
    public bool _updateWhenUnpause;
    public List<GameObject> _enableIfCoopMode;
    public List<GameObject> _enableIfNotCoopMode;

    private void OnEnable()
    {
        // All four handlers are added in OnEnable and removed in OnDisable, so a disabled object
        // ignores these events and is refreshed by the check when it is enabled again.
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        GameUtil.ControllersManager.ControllerAssignationChanged += OnControllerAssignationChanged;

        PauseScreen.GetInstance().GameUnPausedDelegate += OnUnpause;

        CheckIfCoopMode();
    }

    private void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
        GameUtil.ControllersManager.ControllerAssignationChanged -= OnControllerAssignationChanged;
        PauseScreen.GetInstance().GameUnPausedDelegate -= OnUnpause;
    }

    private void Start()
    {
        CheckIfCoopMode();
    }

    private void OnUnpause()
    {
        if(_updateWhenUnpause)
        {
            CheckIfCoopMode();
        }
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs obj)
    {
        if (_updateWhenControllersChange)
        {
            CheckIfCoopMode();
        }
    }

    private void OnControllerConnected(ControllerStatusChangedEventArgs obj)
    {
        if (_updateWhenControllersChange)
        {
            CheckIfCoopMode();
        }
    }

    private void OnControllerAssignationChanged()
    {
        if (_updateWhenControllersChange)
        {
            CheckIfCoopMode();
        }
    }

    public void CheckIfCoopMode()
    {
        foreach (var go in _enableIfCoopMode)
        {
            go.SetActive(GameUtil.CoopMode);
        }

        // An object placed in both lists ends up following this one, since it is set last.
        foreach (var go in _enableIfNotCoopMode)
        {
            go.SetActive(!GameUtil.CoopMode);
        }
    }
}
