/*
 * Listed objects go inactive when something leaves the trigger and come back on entry, unless
 * _stayOffAfterLeaving is set.
 */
using UnityEngine;

public class DisableOnTriggerExit : MonoBehaviour
{
    public GameObject[] _objects;
    public bool _stayOffAfterLeaving = false;

    void OnTriggerExit2D( Collider2D collider )
    {
        foreach ( GameObject o in _objects )
        {
            o.SetActive( false );
        }
    }

    void OnTriggerEnter2D( Collider2D collider )
    {
        if ( !_stayOffAfterLeaving )
        {
            foreach ( GameObject o in _objects )
            {
                o.SetActive( true );
            }
        }
    }
}
