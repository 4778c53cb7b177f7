/*
 * Forwards trigger enter, stay and exit events from this object's collider to every BaseOnCollide
 * on the relay target, passing both the other collider and its own. Enters that arrive before
 * Start or before a target exists are queued and replayed when the target is assigned through
 * relayTarget; stay and exit events without a target are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RelayTriggerToBaseOnCollide : MonoBehaviour
{
    private List<Collider2D> _delayedCollision = new List<Collider2D>();
    public GameObject _relayTarget;
    private BaseOnCollide[] _damageOnCollides;
    private bool _isStarted;

    private void Start()
    {
        this._isStarted = true;
        if(!(this._relayTarget != null))
        {
            return;
        }
        // Goes through the setter so receivers are looked up and queued enters are replayed.
        this.relayTarget = this._relayTarget;
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        // Queued until both a target and Start exist.
        if(this._relayTarget == null || !this._isStarted)
        {
            this._delayedCollision.Add(other);
        }
        else
        {
            foreach(BaseOnCollide dmgCollider in this._damageOnCollides)
            {
                dmgCollider.RelayedOnTriggerEnter2D(other, GetComponent<Collider2D> ());
            }
        }
    }

    protected virtual void OnTriggerStay2D(Collider2D other)
    {
        if(this._relayTarget == null)
        {
            return;
        }
        foreach(BaseOnCollide dmgCollider in this._damageOnCollides)
        {
            dmgCollider.RelayedOnTriggerStay2D(other, GetComponent<Collider2D> ());
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        if(this._relayTarget == null)
        {
            return;
        }
        foreach(BaseOnCollide dmgCollider in this._damageOnCollides)
        {
            dmgCollider.RelayedOnTriggerExit2D(other, GetComponent<Collider2D> ());
        }
    }

    public GameObject relayTarget
    {
        get
        {
            return this._relayTarget;
        }
        set
        {
            this._relayTarget = value;
            // The receivers are read once here; components added to the target later are not
            // included.
            this._damageOnCollides = this._relayTarget.GetComponents<BaseOnCollide>();
            foreach(UnityEngine.Object collider in this._delayedCollision)
            {
                // Each queued collider goes through the normal enter path, and the queue is
                // cleared afterwards.
                this.OnTriggerEnter2D(collider as Collider2D);
            }
            this._delayedCollision.Clear();
        }
    }
}
