/*
 * Switches a set of objects on, switches them off once the timer passes the active time, and
 * restarts the cycle after the repeat time only while something is inside the trigger. OnEnable
 * starts a cycle immediately.
 */
using UnityEngine;

public class LoopOnTriggerStay : MonoBehaviour
{
    public float _activeTime;
    public float _repeatTime;
    public GameObject[] _objects;

    bool _areObjectsActive;
    bool _isInTrigger;

    float _timer;

    private void OnEnable()
    {
        _timer = 0;
        ActivateObjects();
    }

    private void Update()
    {
        // With an active time of 1 and a repeat time of 3, the objects are on for the first second
        // and off until the third. The timer then stops advancing, and the cycle restarts on the
        // first frame in which something is in the trigger.
        if (_timer < _repeatTime)
        {
            _timer += Time.deltaTime;
            if (_timer > _activeTime && _areObjectsActive)
            {
                DeactivateObjects();
            }
        }
        else if (_isInTrigger)
        {
            _timer = 0;
            ActivateObjects();
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (!IsInvoking("ActivateObject"))
        {
            _isInTrigger = true;
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        _isInTrigger = false;
    }

    private void ActivateObjects()
    {
        foreach (GameObject obj in _objects)
        {
            obj.SetActive(true);
        }
        _areObjectsActive = true;
    }

    private void DeactivateObjects()
    {
        foreach (GameObject obj in _objects)
        {
            obj.SetActive(false);
        }
        _areObjectsActive = false;
    }
}
