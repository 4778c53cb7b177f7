/*
 * Deactivates the listed objects while something is inside the trigger and reactivates them on
 * exit, unless _stayOffAfterLeaving is set. _triggerEntered remembers an entry that has not
 * exited. When the component is re-enabled, it can then run the exit path itself if nothing is
 * touching any more.
 */
using UnityEngine;

public class DisableOnTriggerEnter : MonoBehaviour
{
    public GameObject[] _objects;
    public bool _stayOffAfterLeaving = false;
    [Tooltip("Check if the trigger had a collider inside prior to being disabled once re-enabled.")]
    public bool _checkIsTouchingOnEnable;

    private bool _triggerEntered = false;

    private void OnEnable()
    {
        // No exit callback arrives while the component is off, so the flag may still be set from
        // before. IsTouchingLayers with no argument checks every layer.
        if ( _checkIsTouchingOnEnable && _triggerEntered )
        {
            bool isTouching = false;
            Collider2D[] cols = GetComponents<Collider2D>();
            for ( int i = 0; i < cols.Length; i++ )
            {
                if ( cols[i].IsTouchingLayers() )
                {
                    isTouching = true;
                    break;
                }
            }
            if ( !isTouching )
            {
                // The exit handler ignores its argument, so null is passed.
                OnTriggerExit2D( null );
            }
        }
    }

    void OnTriggerEnter2D( Collider2D collider )
    {
        _triggerEntered = true;
        foreach ( GameObject o in _objects )
        {
            o.SetActive( false );
        }
    }

    void OnTriggerExit2D( Collider2D collider )
    {
        _triggerEntered = false;
        if ( !_stayOffAfterLeaving )
        {
            foreach ( GameObject o in _objects )
            {
                o.SetActive( true );
            }
        }
    }
}
