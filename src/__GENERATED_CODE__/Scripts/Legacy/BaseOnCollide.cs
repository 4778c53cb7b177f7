/*
 * Collision handler base. Trigger callbacks on this object and relayed calls from other colliders
 * both pass through the public Relayed methods into protected virtual hooks that subclasses
 * override. The base hooks do nothing. The self argument tells a hook which collider was hit.
 */
using UnityEngine;


public class BaseOnCollide : MonoBehaviour 
{
    public void RelayedOnTriggerEnter2D( Collider2D other, Collider2D self )
    {
        InternalRelayedOnTriggerEnter2D( other, self );
    }
    public void RelayedOnTriggerStay2D( Collider2D other, Collider2D self )
    {
        InternalRelayedOnTriggerStay2D( other, self );
    }
    public void RelayedOnTriggerExit2D( Collider2D other, Collider2D self )
    {
        InternalRelayedOnTriggerExit2D( other, self );
    }

    virtual protected void InternalRelayedOnTriggerEnter2D( Collider2D other, Collider2D self )
    {
    }
    virtual protected void InternalRelayedOnTriggerStay2D( Collider2D other, Collider2D self )
    {
    }
    virtual protected void InternalRelayedOnTriggerExit2D( Collider2D other, Collider2D self )
    {
    }

    void OnTriggerEnter2D( Collider2D other )
    {
       // The first Collider2D on this object is passed as self.
       RelayedOnTriggerEnter2D( other, GetComponent<Collider2D>() );
    }

    void OnTriggerStay2D( Collider2D other )
    {
        RelayedOnTriggerStay2D( other, GetComponent<Collider2D>() );
    }

    void OnTriggerExit2D( Collider2D other )
    {
        RelayedOnTriggerExit2D( other, GetComponent<Collider2D>() );
    }


}
