/*
 * Trigger zone that pushes characters when their rigidbody enters. Each entering Rigidbody2D is
 * checked against a per-enable list, and then ApplyKnockback finds its Character and hands speed,
 * duration, direction and priority to that character's knockback behaviour. The list is cleared on
 * disable, so a body can be hit again once the zone is re-enabled.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class KnockbackZone : MonoBehaviour
{
    public Transform _knockbackOrigin;
    public float _knockbackSpeed = 30;
    public float _knockbackTime = 0.5f;
    [Tooltip("Only one knockback can be active at a time, the one active is determined by highest speed * remainingTime * priority")]
    public float _knockbackPriorityModifier = 1;
    [Tooltip("If this is false, knockback can only be applied once per enable per rigidbody")]
    public bool _applyOnEachReenter = false;

    public bool _specifyDirection = false;
    public Vector2 _knockbackDirection = Vector2.zero;
    public bool _xIsAwayFromOrigin = false;

    [SerializeField] List<Rigidbody2D> _affectedRigidbodies = new List<Rigidbody2D>();

    void Reset()
    {
        _knockbackOrigin = transform;
    }

    /// <summary>
    /// Forces the collider into trigger mode in the editor, because only OnTriggerEnter2D drives
    /// the knockback.
    /// </summary>
    private void OnValidate()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (!col.isTrigger)
        {
            col.isTrigger = true;
        }
    }

    void OnDisable()
    {
        _affectedRigidbodies.Clear();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Rigidbody2D rigidbody = collision.attachedRigidbody;
        if (rigidbody == null) { return; }
        if (_affectedRigidbodies.Contains(rigidbody)) { return; }
        if (!_applyOnEachReenter)
        {
            // Only recorded when re-entry is off; otherwise the list stays empty and every entry
            // applies knockback again.
            _affectedRigidbodies.Add(rigidbody);
        }
        ApplyKnockback(rigidbody);
    }

    private void ApplyKnockback(Rigidbody2D rb)
    {
        Character character = rb.GetComponent<Character>();
        // Silently skipped for bodies without a Character or with an inactive knockback behaviour,
        // but with re-entry off the body is still recorded above.
        if (character == null || character._knockbackBehaviour == null || !character._knockbackBehaviour.gameObject.activeInHierarchy)
        {
            return;
        }

        // Default direction is the raw offset from origin to body, passed on without normalizing,
        // so its length grows with distance.
        Vector2 knockbackDirection = rb.position - (Vector2)_knockbackOrigin.position;
        if (_specifyDirection)
        {
            if (_xIsAwayFromOrigin)
            {
                // Example: a body left of the origin (x offset -3) with _knockbackDirection (2,1)
                // gives (-2,1), so the horizontal push points away from the origin.
                knockbackDirection = new Vector2(Mathf.Sign(knockbackDirection.x) * _knockbackDirection.x, _knockbackDirection.y);
            }
            else
            {
                knockbackDirection = _knockbackDirection;
            }
        }
        character._knockbackBehaviour.ApplyKnockback(_knockbackSpeed, _knockbackTime, knockbackDirection, _knockbackPriorityModifier);
    }
}
