/*
 * Before the base step runs each fixed update, decides whether the player drops through one-way
 * platforms. Ignoring stays on while _automaticPassthrough is set. Otherwise it turns on for this
 * step only when the last behaviour outranks the dropdown threshold, the input points down, and
 * jump is held.
 */
using System;
using UnityEngine;

public class PlayerOneWayPlatformManager : OneWayPlatformManager
{
    public int _dropdownPriority = 20;
    public int _dropdownSubPriority = -1;
    public bool _automaticPassthrough;
    private BehaviourManager _playerBehaviourManager;

    protected override void Awake()
    {
        base.Awake();
        // Searches below the physics manager, inactive children included.
        this._playerBehaviourManager = this._physicsManager.GetComponentInChildren<BehaviourManager>(true);
    }

    protected override void FixedUpdate()
    {
        bool dropdownAllowed = false;
        if(this._playerBehaviourManager._lastBehaviour != null)
        {
            // Outranks means a higher priority, or an equal priority with a higher sub-priority.
            if(this._playerBehaviourManager._lastBehaviour._priority > this._dropdownPriority)
            {
                dropdownAllowed = true;
            }
            else if(this._playerBehaviourManager._lastBehaviour._priority == this._dropdownPriority && this._playerBehaviourManager._lastBehaviour._subPriority > this._dropdownSubPriority)
            {
                dropdownAllowed = true;
            }
        }
        this._ignoreAllPassthrough = this._automaticPassthrough;
        // Down means a normalized y of -0.7 or less; for example (0.5, -0.8) counts.
        if(!this._ignoreAllPassthrough & dropdownAllowed && (this._playerBehaviourManager._controller != null && this._playerBehaviourManager._controller.GetNormalizedDirection(InputType.HORIZONTAL, InputType.VERTICAL).y <= -0.7f && this._playerBehaviourManager._controller.GetAction(InputType.JUMP)))
        {
            this._ignoreAllPassthrough = true;
        }
        base.FixedUpdate();
    }
}
