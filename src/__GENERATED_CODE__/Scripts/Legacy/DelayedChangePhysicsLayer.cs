/*
 * Moves the object onto _newLayerType's layer _delay seconds after Start. Destroying the object
 * first cancels the pending change.
 */
using UnityEngine;

public class DelayedChangePhysicsLayer : MonoBehaviour
{
    public float _delay;
    public LayerType _newLayerType;

    private void Start()
    {
        Invoke( "ChangeLayer", _delay );
    }

    private void OnDestroy()
    {
        CancelInvoke( "ChangeLayer" );
    }

    private void ChangeLayer()
    {
        this.gameObject.layer = (int)_newLayerType;
    }
}
