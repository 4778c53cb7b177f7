/*
 * Shows one set of objects when a character is player controlled and another set when it is not.
 * The check runs on enable and in Start, and also whenever a controller connects or disconnects if
 * _updateWhenControllersChange is set. The handlers are added in OnEnable and removed in
 * OnDisable.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class EnableIfCharacterPlayerControlled : MonoBehaviour
{
    public Transform _characterTarget;
    public bool _updateWhenControllersChange;
    public List<GameObject> _enableIfPlayerControlled;
    public List<GameObject> _enableIfNotPlayerControlled;

    private void OnEnable()
    {
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;

        CheckIfPlayerControlled();
    }

    private void OnDisable()
    {
        ReInput.ControllerConnectedEvent -= OnControllerConnected;
        ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
    }

    private void Start()
    {
        CheckIfPlayerControlled();
    }

    private void OnControllerDisconnected(ControllerStatusChangedEventArgs obj)
    {
        if (_updateWhenControllersChange)
        {
            CheckIfPlayerControlled();
        }
    }

    private void OnControllerConnected(ControllerStatusChangedEventArgs obj)
    {
        if (_updateWhenControllersChange)
        {
            CheckIfPlayerControlled();
        }
    }

    public void CheckIfPlayerControlled()
    {
        Character character = null;
        // If _characterTarget carries an ObjectTarget, the Character is taken from the object that
        // target resolves to; otherwise it must sit on _characterTarget itself.
        ObjectTarget target = _characterTarget.GetComponent<ObjectTarget>();

        if (target != null)
        {
            var t = target.GetTarget();
            if (t != null)
            {
                character = t.GetComponent<Character>();
            }
        }
        else
        {
            character = _characterTarget.GetComponent<Character>();
        }

        // Without a Character, or further down without a controller, the objects keep whatever
        // state they already had.
        if (character == null)
        {
            Debug.LogError("Could not find Character class on targetCharacter");
            return;
        }

        if (character._controller == null)
            return;

        var playerControlled = character._controller.IsPlayerControlled();

        // Both lists are set on every check, so an object placed in both ends up matching the
        // second list.
        foreach (var go in _enableIfPlayerControlled)
        {
            go.SetActive(playerControlled);
        }

        foreach (var go in _enableIfNotPlayerControlled)
        {
            go.SetActive(!playerControlled);
        }
    }
}
