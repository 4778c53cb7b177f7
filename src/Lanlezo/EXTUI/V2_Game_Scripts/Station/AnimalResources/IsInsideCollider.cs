/*
 * A 2D trigger that tells a SeeInsideMask when characters enter or leave it. A character counts
 * only when its physics body collider touches the trigger, so its other colliders cause no extra
 * enter or exit calls.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class IsInsideCollider : MonoBehaviour
{
    public SeeInsideMask _seeInsideMask;

    private void OnTriggerEnter2D(Collider2D other)
    {
        BehaviourManager manager = GetManager(other);
        // The Contains check stops a manager that is already inside from being entered twice.
        if (manager != null && _seeInsideMask != null && !_seeInsideMask.InsideManagers.Contains(manager))
        {
            _seeInsideMask.EnterInside(manager);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        BehaviourManager manager = GetManager(other);
        if (manager != null && _seeInsideMask != null && _seeInsideMask.InsideManagers.Contains(manager))
        {
            _seeInsideMask.ExitInside(manager);
        }
    }

    private static BehaviourManager GetManager(Collider2D other)
    {
        Character character = other.GetComponentInParent<Character>();
        // Returns null when the collider has no Character parent, the character lacks a physics
        // manager, or the collider is not its body collider.
        return character != null && character._physicsManager != null && character._physicsManager._bodyCollider == other ? character._behaviourManager : null;
    }
}
