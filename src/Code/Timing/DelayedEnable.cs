/*
 * OnEnable hides the objects and restarts the timer. Update adds up the frame time and activates
 * the objects once the delay is reached, and does so only once per enable.
 */
using System.Collections.Generic;
using UnityEngine;

// Enables its objects _timeBeforeEnable seconds after it was enabled (the delay can be set meanwhile).
public class DelayedEnable : MonoBehaviour
{
    public float _timeBeforeEnable = 1f;
    public List<GameObject> _objectsToEnable = new List<GameObject>();

    private float _enabledTime;
    private bool _done;

    void OnEnable()
    {
        _enabledTime = 0f;
        _done = false;
        SetObjectsActive(false);
    }

    void Update()
    {
        // Time.deltaTime is scaled time, so a zero timeScale holds the objects back.
        _enabledTime += Time.deltaTime;
        if (!_done && _enabledTime >= _timeBeforeEnable)
        {
            _done = true;
            SetObjectsActive(true);
        }
    }

    private void SetObjectsActive(bool active)
    {
        foreach (GameObject go in _objectsToEnable)
        {
            // Null entries in the list are skipped.
            if (go != null)
            {
                go.SetActive(active);
            }
        }
    }
}
