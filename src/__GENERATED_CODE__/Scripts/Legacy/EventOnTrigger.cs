/*
 * Fires the enter event when the first rigidbody enters and the exit event when the last one
 * leaves. Occupants are tracked by attached Rigidbody2D, so several colliders on one body count
 * once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class EventOnTrigger : MonoBehaviour
{
    public UnityEvent _onTriggerEnter;
    public UnityEvent _onTriggerExit;
    public bool _exitEventOnDisable = false;

    public List<Rigidbody2D> _affectedRigidbodies = new List<Rigidbody2D>();

    private void OnDisable()
    {
        if ( _exitEventOnDisable )
        {
            _onTriggerExit.Invoke();
        }

        // Clearing the list makes the first entry after re-enabling fire the enter event again.
        _affectedRigidbodies.Clear();
    }

    protected virtual void OnTriggerEnter2D( Collider2D collider )
    {
        // Colliders with no rigidbody all share the null entry, so together they count as one
        // occupant.
        if ( !_affectedRigidbodies.Contains( collider.attachedRigidbody ) )
        {
            if ( _affectedRigidbodies.Count == 0 )
            {
                _onTriggerEnter.Invoke();
            }
            _affectedRigidbodies.Add( collider.attachedRigidbody );
        }
    }

    protected virtual void OnTriggerExit2D( Collider2D collider )
    {
        if ( _affectedRigidbodies.Contains( collider.attachedRigidbody ) )
        {
            _affectedRigidbodies.Remove( collider.attachedRigidbody );
            // Exit fires only when this removal empties the list.
            if ( _affectedRigidbodies.Count == 0 )
            {
                _onTriggerExit.Invoke();
            }
        }
    }
}
