/*
 * Base for anything an Interaction drives. InteractStart records the character and interaction,
 * marks the response running, raises InteractionStarted, then calls OnInteractionStart.
 * InteractEnd calls OnInteractionEnd, then raises InteractionEnded. A lock defers cancellation:
 * InteractCancel while locked only records the request, and Unlock carries it out by ending.
 * Disabling the component ends a running interaction.
 */
using System;
using UnityEngine;

public abstract class InteractionResponse : MonoBehaviour
{
    public bool _cancelable = true;

    [HideInInspector]
    public ActionDelegate<Action> InteractionStarted = new ActionDelegate<Action>();
    [HideInInspector]
    public ActionDelegate<Action> InteractionEnded = new ActionDelegate<Action>();

    protected bool _cancelRequestReceived;

    private bool _running;
    private bool _locked;
    private Character _interactingCharacter;
    private Interaction _interaction;

    public virtual bool running
    {
        get { return _running; }
    }

    public virtual Character interactingCharacter
    {
        get { return _interactingCharacter; }
    }

    public virtual Interaction interaction
    {
        get { return _interaction; }
    }

    public virtual bool locked
    {
        get { return _locked; }
    }

    public virtual void InteractStart(Character interactingCharacter, Interaction interaction)
    {
        // A new start while running ends the old one first, so listeners see that end before the
        // new start.
        if (_running)
        {
            InteractEnd();
        }
        _interactingCharacter = interactingCharacter;
        // May be null when a response is started without an Interaction.
        _interaction = interaction;
        _running = true;
        _locked = false;
        _cancelRequestReceived = false;
        InteractionStarted.Invoke();
        OnInteractionStart();
    }

    public virtual void InteractEnd()
    {
        // Ending an idle response does nothing, so the events fire only on a real end.
        if (!_running)
        {
            return;
        }
        // State is cleared before the callbacks run, so a handler that calls InteractStart gets a
        // clean start.
        _running = false;
        _locked = false;
        _cancelRequestReceived = false;
        OnInteractionEnd();
        InteractionEnded.Invoke();
    }

    public virtual void InteractCancel()
    {
        // Idle or non-cancelable responses ignore cancels; InteractEnd still ends them.
        if (!_running || !_cancelable)
        {
            return;
        }
        if (_locked)
        {
            _cancelRequestReceived = true;
        }
        else
        {
            InteractEnd();
        }
    }

    public virtual void Lock()
    {
        // There is no counter: a single Unlock releases any number of Lock calls.
        _locked = true;
    }

    public virtual void Unlock()
    {
        _locked = false;
        // A cancel that arrived while locked is carried out now.
        if (_cancelRequestReceived && _running)
        {
            InteractEnd();
        }
    }

    public virtual bool CanBeCanceledByInteraction()
    {
        return _cancelable;
    }

    public virtual void ClearCancelRequests()
    {
        // Drops a pending cancel, so the next Unlock does not end the interaction.
        _cancelRequestReceived = false;
    }

    protected virtual void OnDisable()
    {
        if (_running)
        {
            InteractEnd();
        }
    }

    protected abstract void OnInteractionStart();

    protected abstract void OnInteractionEnd();
}
