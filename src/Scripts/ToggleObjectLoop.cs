using UnityEngine;

public class ToggleObjectLoop : MonoBehaviour // Toggle a certain object every x seconds
{
    public bool _startActive = true; // Start on, toggling off and on

    public float _activeTime;
    public float _repeatTime;
    public float _additionalRandomTime;

    public GameObject _targetObject;

    private void OnEnable()
    {
        StartTimer(_startActive, true);
    }
    private void OnDisable()
    {
        // Names must match the invoked method names. Both are cancelled so that re-enabling does
        // not stack timers.
        CancelInvoke("DeactivateObject");
        CancelInvoke("RepeatTimer");
    }

    private void StartTimer(bool activateObject, bool firstInitialize)
    {
        // Total time is in [_repeatTime, _repeatTime + _additionalRandomTime]. With active 1,
        // repeat 2 and no random time, the first reactivation comes after 2s and later ones every
        // 3s.
        float totalTime = _repeatTime + Random.value * _additionalRandomTime;

        if(activateObject)
        {
            ActivateObject();
        }
        else
        {
            _targetObject.SetActive(false);
        }

        // First initialization gets the full repeat time on screen, other times it's the active time plus the repeat timer
        Invoke("RepeatTimer", firstInitialize ? totalTime : _activeTime + totalTime); // Turn the object back on whenever we're done

        // With an active time of 0, the object is never deactivated here, so it stays on once
        // activated.
        if (_activeTime != 0)
        {
            Invoke("DeactivateObject", _activeTime); // Turn the object off x seconds from now (if active time is 0, don't do this)
        }
    }

    void RepeatTimer()
    {
        StartTimer(true, false);
    }

    void ActivateObject()
    {
        // Turned off first, so OnEnable fires on every activation even if the object was already
        // active.
        _targetObject.SetActive(false);
        _targetObject.SetActive(true);
    }

    void DeactivateObject()
    {
        _targetObject.SetActive(false);
    }
}
