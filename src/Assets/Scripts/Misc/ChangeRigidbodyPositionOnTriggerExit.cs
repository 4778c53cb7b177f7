/*
 * Moves the rigidbody attached to a collider leaving this trigger to _destination, first zeroing
 * its velocity when _resetVelocityOnMave is set. Start disables the component when no destination
 * is set.
 */
using UnityEngine;

public class ChangeRigidbodyPositionOnTriggerExit : MonoBehaviour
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

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (_resetVelocityOnMave == true)
        {
            collision.attachedRigidbody.velocity = Vector2.zero;
        }

        collision.attachedRigidbody.gameObject.transform.position = _destination.position;
    }
}
