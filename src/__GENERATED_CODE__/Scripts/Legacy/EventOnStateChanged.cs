/*
 * Invokes one UnityEvent whenever the component or its object becomes enabled and another whenever
 * it becomes disabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnStateChanged : MonoBehaviour
{
    public UnityEvent _onEnable;
    public UnityEvent _onDisable;

    private void OnEnable()
    {
        _onEnable.Invoke();
    }

    private void OnDisable()
    {
        _onDisable.Invoke();
    }
}
