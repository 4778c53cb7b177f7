/*
 * Exposes one public method that invokes a UnityEvent set up in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationCallUnityEvent : MonoBehaviour
{
    public UnityEvent _event;

    public void FireUnityEvent()
    {
        _event.Invoke();
    }
}
