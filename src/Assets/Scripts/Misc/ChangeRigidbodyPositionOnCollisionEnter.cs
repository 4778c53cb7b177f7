/*
 * Moves any body that collides with this object to _destination, first zeroing its velocity when
 * _resetVelocityOnMave is set. Start disables the component when no destination is set.
 */
using UnityEngine;

public class ChangeRigidbodyPositionOnCollisionEnter : MonoBehaviour
{
    public Transform _destination;
    public bool _resetVelocityOnMave = true;

    // Start is called before the first frame update
    void Start()
    {
        if (_destination == null)
        {
            enabled = false;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (_resetVelocityOnMave == true)
        {
            collision.rigidbody.velocity = Vector2.zero;
        }

        collision.rigidbody.gameObject.transform.position = _destination.position;
    }
}
