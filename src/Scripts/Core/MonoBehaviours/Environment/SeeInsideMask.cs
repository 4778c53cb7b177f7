/*
 * Tracks which BehaviourManagers are inside an area and shows the fade-in object while any of them
 * is player controlled, and the fade-out object otherwise. Entering and leaving are accepted only
 * on the matching side of y = 800 unless forced. Each accepted change refreshes the state, which
 * fires _enterInside or _exitInside according to the overall result, and then notifies the
 * per-manager OnEnterInside or OnExitInside listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class SeeInsideMask : MonoBehaviour
{
    public List<BehaviourManager> InsideManagers => _insideManagers;

    public FadeEverything _fadeIn;
    public FadeEverything _fadeOut;
    public UnityEvent _enterInside;
    public UnityEvent _exitInside;

    public ActionDelegate<Action<BehaviourManager>> OnEnterInside = new ActionDelegate<Action<BehaviourManager>>();
    public ActionDelegate<Action<BehaviourManager>> OnExitInside = new ActionDelegate<Action<BehaviourManager>>();

    private List<BehaviourManager> _insideManagers = new List<BehaviourManager>();

    public void Awake() => UpdateState();

    public void EnterInside(BehaviourManager m, bool forceEnter = false)
    {
        // The bitwise | evaluates both sides; a manager enters only when its world y is above 800
        // or when entry is forced.
        if (m.transform.position.y > 800f | forceEnter)
        {
            _insideManagers.Add(m);
            UpdateState();
            ActionDelegateOverride.Invoke(OnEnterInside, m);
        }
    }

    public void ExitInside(BehaviourManager m, bool forceExit = false)
    {
        if (m.transform.position.y < 800f | forceExit)
        {
            _insideManagers.Remove(m);
            UpdateState();
            ActionDelegateOverride.Invoke(OnExitInside, m);
        }
    }

    /// <summary>
    /// Destroyed managers compare equal to null in Unity and are dropped first. The event for the
    /// current state fires on every call, even when nothing changed, and the call from Awake, with
    /// an empty list, shows the fade-out object and fires _exitInside.
    /// </summary>
    private void UpdateState()
    {
        _insideManagers.RemoveAll(p => p == null);

        bool inside = _insideManagers.Any(p => p._controller.IsPlayerControlled());

        _fadeIn.gameObject.SetActive(inside);
        _fadeOut.gameObject.SetActive(!inside);

        if (inside)
        {
            _enterInside.Invoke();
        }
        else
        {
            _exitInside.Invoke();
        }
    }
}
