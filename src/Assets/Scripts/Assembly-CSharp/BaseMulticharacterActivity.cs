/*
 * Base for an activity shared by several characters, moving through Waiting, Running and Ended.
 * Subclasses call StartActivity and EndActivity and override the On hooks, while characters join
 * and leave the shared list. A cancel that arrives while locked is held until locked is cleared.
 * After the activity ends, it returns to Waiting once no characters remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseMulticharacterActivity : MonoBehaviour
{
    public enum ActivityState
    {
        Waiting,
        Running,
        Ended
    }

    [Tooltip("Whether the characters may cancel the activity while it runs")]
    public bool _cancelable = true;

    public event Action<Character> CharacterLeft;
    public event Action ActivityEnded;

    public List<Character> interactingCharacters { get; } = new List<Character>();
    public ActivityState state { get; private set; }

    protected bool _cancelRequestReceived;
    private bool _locked;

    public bool locked
    {
        get { return _locked; }
        set
        {
            _locked = value;
            // Unlocking replays a deferred cancel. The flag is cleared first, and CancelActivity
            // still ignores the cancel unless the activity is running and cancelable.
            if (!value && _cancelRequestReceived)
            {
                _cancelRequestReceived = false;
                CancelActivity();
            }
        }
    }

    public void JoinActivity(Character character)
    {
        if (character == null || interactingCharacters.Contains(character))
        {
            return;
        }
        interactingCharacters.Add(character);
        OnCharacterJoin(character);
    }

    public void LeaveActivity(Character character)
    {
        if (!interactingCharacters.Remove(character))
        {
            return;
        }
        OnCharacterLeave(character);
        CharacterLeft?.Invoke(character);
        // The last character leaving an Ended activity returns it to Waiting; while any character
        // remains, it stays Ended.
        if (interactingCharacters.Count == 0 && state == ActivityState.Ended)
        {
            state = ActivityState.Waiting;
        }
    }

    public void CancelCharacter(Character character)
    {
        // One participant's cancel cancels the whole activity for everyone.
        if (interactingCharacters.Contains(character))
        {
            CancelActivity();
        }
    }

    public virtual void CancelActivity()
    {
        if (state != ActivityState.Running || !_cancelable)
        {
            return;
        }
        if (locked)
        {
            // The cancel is held until locked is set false, which then calls CancelActivity again.
            _cancelRequestReceived = true;
        }
        else
        {
            EndActivity();
        }
    }

    protected void StartActivity()
    {
        if (state == ActivityState.Running)
        {
            return;
        }
        state = ActivityState.Running;
        // Clears a cancel left over from an earlier run, so it cannot end this run on unlock.
        _cancelRequestReceived = false;
        OnActivityStart();
    }

    protected void EndActivity()
    {
        if (state != ActivityState.Running)
        {
            return;
        }
        state = ActivityState.Ended;
        _cancelRequestReceived = false;
        OnActivityEnd();
        ActivityEnded?.Invoke();
        // With nobody left, the activity goes straight back to Waiting; otherwise it stays Ended
        // until LeaveActivity empties the list.
        if (interactingCharacters.Count == 0)
        {
            state = ActivityState.Waiting;
        }
    }

    protected virtual void OnActivityStart()
    {
    }

    protected virtual void OnActivityEnd()
    {
    }

    protected virtual void OnCharacterJoin(Character character)
    {
    }

    protected virtual void OnCharacterLeave(Character character)
    {
    }
}
