/*
 * Invokes a UnityEvent when one of the listed 2D colliders touches this object, through either a
 * physics collision or a trigger entry. Unlisted colliders are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

public class EventOnSpecificCollision : MonoBehaviour
{
    public UnityEvent _event;
    public List<Collider2D> _colliders = new List<Collider2D>();

    private void OnCollisionEnter2D(Collision2D coll)
    {
        TryCollision(coll.collider);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        TryCollision(other);
    }

    private void TryCollision(Collider2D other)
    {
        if (_colliders.Contains(other))
        {
            _event.Invoke();
        }
    }
}
