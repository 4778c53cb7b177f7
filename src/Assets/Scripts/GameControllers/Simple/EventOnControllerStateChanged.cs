using UnityEngine;
using UnityEngine.Events;

public class EventOnControllerStateChanged : MonoBehaviour
{
    public UnityEvent _event;
    
    /// <summary>
    /// Raises one inspector UnityEvent whenever Rewired reports a controller connecting or
    /// disconnecting, while the component is enabled. Both handlers log and invoke the same event,
    /// so listeners cannot tell a connect from a disconnect. The subscriptions are removed in
    /// OnDisable, so a disabled object stops reacting.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("Controller state change registered");
        Rewired.ReInput.ControllerConnectedEvent += OnControllerConnected; //connect
        Rewired.ReInput.ControllerDisconnectedEvent += OnControllerDisconnected; //disconnect
}

    void OnDisable()
    {
        Rewired.ReInput.ControllerConnectedEvent -= OnControllerConnected; //remove connect
            Rewired.ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected; //remove disconnect
    }

    private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        Debug.Log("Controller state change invoked");
        _event.Invoke();
    }
    
    private void OnControllerDisconnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        Debug.Log("Controller state change invoked");
        _event.Invoke();
    }
}
