/*
 * Forwards the base trigger's enter and exit handling only when the collider belongs to a
 * Character whose type is in the allowed list. When the matching event has no persistent
 * listeners, it returns before doing the parent lookup at all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Rewired;
using Sirenix.Serialization;

public class EventOnTriggerSpecificCharacter : EventOnTrigger
{
    public List<CharacterType> _allowedTypes;

    protected override void OnTriggerEnter2D(Collider2D collider)
    {
        if (_onTriggerEnter.GetPersistentEventCount() == 0)
        {
            return;
        }

        // GetComponentInParent also searches the collider's own object, so a child hitbox still
        // resolves to the Character that owns it.
        Character character = collider.GetComponentInParent<Character>();
        if (character != null && _allowedTypes.Contains(character._characterType))
        {
            base.OnTriggerEnter2D(collider);
        }
    }

    protected override void OnTriggerExit2D(Collider2D collider)
    {
        if (_onTriggerExit.GetPersistentEventCount() == 0)
        {
            return;
        }

        Character character = collider.GetComponentInParent<Character>();
        if (character != null && _allowedTypes.Contains(character._characterType))
        {
            base.OnTriggerExit2D(collider);
        }
    }
}
