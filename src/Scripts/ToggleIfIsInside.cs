/*
 * Treats the character as inside when its BehaviourManager's world Y is above 800. On enable and
 * on disable, it sets _enableWhenInside active to match and _disableWhenInside to the opposite;
 * _checkInverse swaps both. The state is sampled only at those two moments, not every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleIfIsInside : MonoBehaviour
{
    public BehaviourManager _manager;
    public List<GameObject> _enableWhenInside;
    public List<GameObject> _disableWhenInside;

    public bool _checkInverse;

    private void OnEnable()
    {
        if (_manager == null)
        {
            // When _manager is unassigned, there must be a Character on this object or a parent.
            _manager = transform.GetComponentInParent<Character>()._behaviourManager;
        }

        if (_manager != null)
        {
            CheckToggle();
        }
        else
        {
            Debug.LogError("Manager is null, toggles won't work");
        }
    }

    private void OnDisable()
    {
        if (_manager != null)
        {
            CheckToggle();
        }
    }

    private void CheckToggle()
    {
        // The comparison is strict, so Y equal to 800 counts as outside.
        bool isInside = _manager.transform.position.y > 800;

        // With _checkInverse set and Y at 900, the enable list goes inactive and the disable list
        // goes active.
        if (_checkInverse)
        {
            foreach (GameObject enablingObject in _enableWhenInside)
            {
                enablingObject.SetActive(!isInside);
            }
            foreach (GameObject disablingObject in _disableWhenInside)
            {
                disablingObject.SetActive(isInside);
            }
        }
        else
        {
            foreach (GameObject enablingObject in _enableWhenInside)
            {
                enablingObject.SetActive(isInside);
            }
            foreach (GameObject disablingObject in _disableWhenInside)
            {
                disablingObject.SetActive(!isInside);
            }
        }
    }
}
