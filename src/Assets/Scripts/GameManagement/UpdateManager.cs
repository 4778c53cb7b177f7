/*
 * Invokes the ManagedUpdate delegates of specific component types from its own Update, in the
 * order they registered. Each type has a Register/Unregister pair that wraps the component's
 * ManagedUpdate in a delegate. Because delegates compare equal by target and method, Unregister
 * removes the one that Register added, and duplicates are kept out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Calls ManagedUpdate on the registered objects once a frame, in the order they registered.
public class UpdateManager : MonoBehaviour
{
    /// <summary>
    /// A fresh target.ManagedUpdate equals the stored delegate, so Contains and Remove find it.
    /// </summary>
    private readonly List<Action> _updates = new List<Action>();

    void Awake()
    {
        GameUtil.UpdateManager = this;
    }

    void OnDestroy()
    {
        if (GameUtil.UpdateManager == this)
        {
            GameUtil.UpdateManager = null;
        }
    }

    void Update()
    {
        // The loop runs over a copy, so callbacks may register or unregister others during it.
        // Entries added in a frame first run in the next frame.
        foreach (Action update in _updates.ToArray())
        {
            // Entries removed earlier in the same frame are skipped. A destroyed Unity object
            // compares equal to null, so its update is skipped, but the delegate stays listed
            // until it is unregistered. Delegates whose target is not a Unity object always run.
            if (_updates.Contains(update) && (!(update.Target is UnityEngine.Object target) || target != null))
            {
                update();
            }
        }
    }

    private void Register(Action update)
    {
        if (!_updates.Contains(update))
        {
            _updates.Add(update);
        }
    }

    public void RegisterBackAndForthRotation(BackAndForthRotation target) => Register(target.ManagedUpdate);
    /// <summary>
    /// Unregistering something that was never registered does nothing, since List.Remove then
    /// simply returns false.
    /// </summary>
    public void UnregisterBackAndForthRotation(BackAndForthRotation target) => _updates.Remove(target.ManagedUpdate);
    public void RegisterConditionEnable(ConditionEnable target) => Register(target.ManagedUpdate);
    public void UnregisterConditionEnable(ConditionEnable target) => _updates.Remove(target.ManagedUpdate);
    public void RegisterConversationManager(ConversationManager target) => Register(target.ManagedUpdate);
    public void UnregisterConversationManager(ConversationManager target) => _updates.Remove(target.ManagedUpdate);
    public void RegisterFX_EventZone_Storm(FX_EventZone_Storm target) => Register(target.ManagedUpdate);
    public void UnregisterFX_EventZone_Storm(FX_EventZone_Storm target) => _updates.Remove(target.ManagedUpdate);
    public void RegisterPlayerMoveBehaviour(PlayerMoveBehaviour target) => Register(target.ManagedUpdate);
    public void UnregisterPlayerMoveBehaviour(PlayerMoveBehaviour target) => _updates.Remove(target.ManagedUpdate);
    public void RegisterTagColorChange(TagColorChange target) => Register(target.ManagedUpdate);
    public void UnregisterTagColorChange(TagColorChange target) => _updates.Remove(target.ManagedUpdate);
    public void RegisterWindowStateController(WindowStateController target) => Register(target.ManagedUpdate);
    public void UnregisterWindowStateController(WindowStateController target) => _updates.Remove(target.ManagedUpdate);
}
