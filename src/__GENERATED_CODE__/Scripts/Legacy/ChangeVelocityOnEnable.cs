/*
 * Sets the rigidbody's velocity to _newVelocity on each enable and, when _reapplyOnUpdate is set,
 * again on every physics step.
 */
using UnityEngine;

public class ChangeVelocityOnEnable : MonoBehaviour
{
    public Rigidbody2D _rigibody;
    public Vector2 _newVelocity;
    public bool _reapplyOnUpdate = false;

    private void OnEnable()
    {
        _rigibody.velocity = _newVelocity;
    }

    void FixedUpdate()
    {
        if ( _reapplyOnUpdate )
        {
            _rigibody.velocity = _newVelocity;
        }
    }
}
