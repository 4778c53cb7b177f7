using UnityEngine;

/// <summary>
/// A base class for state machine behaviours that adds extra functionality.
/// </summary>
public abstract class BaseStateBehaviour : StateMachineBehaviour
{
    /// <summary>
    /// Reference to the Animator component this state machine is associated with.
    /// </summary>
    public Animator animator
    {
        // Null until StateMachineExtension.OnEnable assigns it, which happens before Initialize is
        // called.
        get; set;
    }

    /// <summary>
    /// Initializes the state machine behavior. Override this method for custom initialization.
    /// </summary>
    public virtual void Initialize() { }

    /// <summary>
    /// Called on every enable of StateMachineExtension, after Initialize and OnStateEnabled.
    /// </summary>
    public virtual void OnStateStart(Animator animator) { }

    /// <summary>
    /// Called when the state machine is disabled. Override this method for custom behavior.
    /// </summary>
    public virtual void OnStateDisabled() { }

    /// <summary>
    /// Called when the state machine is enabled. Override this method for custom behavior.
    /// </summary>
    public virtual void OnStateEnabled() { }
}
