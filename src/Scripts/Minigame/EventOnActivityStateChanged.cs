/*
 * Relays a BaseActivity's start and finish events to inspector UnityEvents; it subscribes in
 * Awake, so _baseActivity must be assigned by then.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnActivityStateChanged : MonoBehaviour
{
    public BaseActivity _baseActivity;
    public UnityEvent OnActivityStarted;
    public UnityEvent OnActivityFinished;

    void Awake()
    {
        _baseActivity.ActivityStarted += ActivityStartedCallback;
        _baseActivity.ActivityFinished += ActivityFinishedCallback;
    }

    void ActivityStartedCallback()
    {
        if (OnActivityStarted != null)
        {
            OnActivityStarted.Invoke();
        }
    }

    void ActivityFinishedCallback()
    {
        if (OnActivityFinished != null)
        {
            OnActivityFinished.Invoke();
        }
    }
}
