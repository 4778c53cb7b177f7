using System;
using System.Collections.Generic;
using UnityEngine;

// Objects to switch on and off together: ToggleOn enables _enableObjects and disables _disableObjects.
[Serializable]
public class ToggleTable
{
    public List<GameObject> _enableObjects = new List<GameObject>();
    public List<GameObject> _disableObjects = new List<GameObject>();

    public void ToggleOn()
    {
        Toggle(true);
    }

    public void ToggleOff()
    {
        Toggle(false);
    }

    public void Toggle(bool isOn)
    {
        foreach (GameObject go in _enableObjects)
        {
            if (go != null)
            {
                go.SetActive(isOn);
            }
        }
        foreach (GameObject go in _disableObjects)
        {
            if (go != null)
            {
                go.SetActive(!isOn);
            }
        }
    }

    // Turns this table off then the other on, so objects in both end as the other one wants them.
    public void TransitionTo(ToggleTable other)
    {
        ToggleOff();
        other?.ToggleOn();
    }
}
