/*
 * Base for activities that run between a StartActivity call and an EndActivity call. Start records
 * the interactable and the interacting behaviour manager, then raises ActivityStarted through
 * OnActivityStart. End raises ActivityFinished through OnActivityEnd. Calls made in the wrong
 * state return early, so runs never nest.
 */
using System;
using UnityEngine;

public abstract class BaseActivity : MonoBehaviour
{
    public event Action ActivityStarted;
    public event Action ActivityFinished;

    public Interactable Interactable { get; private set; }
    public BehaviourManager Interacting { get; private set; }
    public bool running { get; private set; }

    public void StartActivity(Interactable interactable, BehaviourManager interacting)
    {
        if (running)
        {
            return;
        }
        Interactable = interactable;
        Interacting = interacting;
        running = true;
        OnActivityStart();
    }

    public void EndActivity()
    {
        if (!running)
        {
            return;
        }
        // running is cleared before the end hook, so a listener that calls EndActivity again
        // returns at once. Interactable and Interacting stay readable during the hook.
        running = false;
        OnActivityEnd();
        Interactable = null;
        Interacting = null;
    }

    public virtual void OnActivityStart()
    {
        ActivityStarted?.Invoke();
    }

    public virtual void OnActivityEnd()
    {
        ActivityFinished?.Invoke();
    }
}
