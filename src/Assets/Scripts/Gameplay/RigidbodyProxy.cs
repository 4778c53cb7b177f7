/*
 * Wraps a PhysicsManager and its Rigidbody2D to read velocity and position and to set mass and
 * gravity. velocity subtracts the manager's last external force, while rawVelocity returns the
 * manager's velocity unchanged. groundPosition refers to the bottom of the manager's body
 * collider, so callers can read or place the body by its feet. Position setters write the
 * transform directly and keep its z.
 */
using UnityEngine;
using TMPro;
using Rewired;

public class RigidbodyProxy
{
    PhysicsManager _manager;
    Rigidbody2D _rigidbody;

    public RigidbodyProxy(PhysicsManager manager, Rigidbody2D rigidbody)
    {
        _manager = manager;
        _rigidbody = rigidbody;
    }

    public Vector2 velocity
    {
        get 
        {
            return _manager.velocity - _manager.lastExternalForce;
        }
    }

    public Vector2 rawVelocity
    {
        get
        {
            return _manager.velocity;
        }
    }

    public Vector2 position
    {
        get
        {
            return _rigidbody.position;
        }
        set
        {
            _rigidbody.transform.position = new Vector3(value.x, value.y, _rigidbody.transform.position.z);
        }
    }

    public Vector2 groundPosition
    {
        get
        {
            return new Vector2(_rigidbody.position.x, _manager._bodyCollider.bounds.min.y);
        }
        set
        {
            float collisionOffset = _manager.position.y - _manager._bodyCollider.bounds.min.y;
            // The offset from the manager position down to the collider's bottom is added back: a
            // target y of 2 with an offset of 0.5 puts the position at 2.5, leaving the collider's
            // bottom at 2.
            Vector3 finalPos = value + collisionOffset * Vector2.up;
            _rigidbody.transform.position = new Vector3(finalPos.x, finalPos.y, _rigidbody.transform.position.z);
        }
    }


    public float mass 
    { 
        get
        {
            return _rigidbody.mass;
        }
        set
        {
            _rigidbody.mass = value;
        }
    }

    public float gravityScale
    {
        get
        {
            return _rigidbody.gravityScale;
        }
        set
        {
            _rigidbody.gravityScale = value;
        }
    }

    public Transform transform
    {
        get
        {
            return _rigidbody.transform;
        }
    }
}
