/*
 * Groups the objects toggled together when a time threshold is met. Toggle(true) activates
 * _objectToEnable and deactivates _objectToDisable, and Toggle(false) reverses both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TimeDefine
{
    public List<GameObject> _objectToEnable = new List<GameObject>();
    public List<GameObject> _objectToDisable = new List<GameObject>();

    public BalanceDataProperty _timeElapsedRequired;

    public void Toggle(bool isOn)
    {
        for(int i = 0; i < _objectToEnable.Count; ++i)
        {
            _objectToEnable[i].SetActive(isOn);
        }

        for(int i = 0; i < _objectToDisable.Count; ++i)
        {
            _objectToDisable[i].SetActive(!isOn);
        }
    }
}
