/*
 * Multiplies the gravity scale of each rigidbody that enters the trigger by a modifier, and
 * divides the modifier back out on exit or when this component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using Sirenix.OdinInspector;
using TMPro;
using Rewired;
using BehaviorDesigner.Runtime;

public class IncreaseGravityScaleWhenInTrigger : MonoBehaviour
{
    public float _gravityModifier = 0.5f;
    /// <summary>
    /// Holds the bodies that currently carry the modifier, so a body reached through a second
    /// collider is not scaled twice.
    /// </summary>
    List<Rigidbody2D> _affectedRB = new List<Rigidbody2D>();

    private void OnDisable()
    {
        foreach (Rigidbody2D rb in _affectedRB)
        {
            if (rb != null && _gravityModifier != 0)
            {
                rb.gravityScale /= _gravityModifier;
            }
        }
        _affectedRB.Clear();
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        Rigidbody2D rb = collider.attachedRigidbody;
        if (rb != null && !_affectedRB.Contains(rb))
        {
            if (rb != null && _gravityModifier != 0)
            {
                // With a modifier of 0.5, a gravity scale of 2 becomes 1 inside the trigger and
                // division restores 2 afterwards. A zero modifier is skipped because it could not
                // be divided back out.
                rb.gravityScale *= _gravityModifier;
            }
            _affectedRB.Add(rb);
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        Rigidbody2D rb = collider.attachedRigidbody;
        if (rb != null && _affectedRB.Contains(rb))
        {
            if (rb != null && _gravityModifier != 0)
            {
                rb.gravityScale /= _gravityModifier;
            }
            _affectedRB.Remove(rb);
        }
    }
}
