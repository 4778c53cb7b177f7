/*
 * Runs one behaviour at a time on a character. Each frame it picks the highest-ranked behaviour,
 * by priority and then sub-priority, that is active and can execute. The running behaviour is
 * interrupted only when it allows interruption and the new one outranks it. The running behaviour
 * is then executed, and a new one is chosen at once if it finished. The manager also keeps a flag
 * set, forwards behaviour events and lets other code take animation away from behaviours. Setup is
 * guarded, so calling it again after Awake has no further effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BehaviourManager : MonoBehaviour
{
    public Character _character;
    public BaseController _controller;
    public tk2dSpriteAnimator _animator;
    public List<BaseBehaviour> _behaviours = new List<BaseBehaviour>();
    public bool _canTurn = true;

    [HideInInspector]
    public BaseBehaviour _lastBehaviour;
    [HideInInspector]
    public Vector2 behaviourTarget;
    [HideInInspector]
    public Vector2 lastActiveDirection = Vector2.right;

    public BasePathfinder.Waypoint pathfindingWaypoint { get; set; }
    public PhysicsManager physicsManager { get; private set; }
    internal bool animationControlTaken { get; private set; }

    public event Action<BaseBehaviour> BehaviourChanged;
    public event Action<BehaviourEventType> BehaviourEvent;

    private BehaviourFlag _flags;
    private bool _setup;
    private readonly List<BaseBehaviour> _ordered = new List<BaseBehaviour>();

    internal void Setup()
    {
        if (_setup)
        {
            return;
        }
        _setup = true;
        if (_character == null)
        {
            _character = GetComponentInParent<Character>();
        }
        // Components are searched for under the character when one is found, and under this object
        // otherwise.
        GameObject root = _character != null ? _character.gameObject : gameObject;
        if (_animator == null)
        {
            _animator = root.GetComponentInChildren<tk2dSpriteAnimator>();
        }
        if (_controller == null)
        {
            _controller = root.GetComponentInChildren<BaseController>();
        }
        physicsManager = root.GetComponentInChildren<PhysicsManager>();
        if (_behaviours == null || _behaviours.Count == 0)
        {
            // This search runs only when no behaviours were assigned. It starts from this object,
            // not the character root, and includes inactive children.
            _behaviours = new List<BaseBehaviour>(GetComponentsInChildren<BaseBehaviour>(true));
        }
    }

    private void Awake()
    {
        Setup();
    }

    private void Update()
    {
        SelectBehaviour();
        if (_lastBehaviour != null && _lastBehaviour.isExecuting)
        {
            _lastBehaviour.Execute();
            // When a behaviour finishes during Execute, another one can start in the same frame
            // instead of leaving a frame with none.
            if (!_lastBehaviour.isExecuting)
            {
                SelectBehaviour();
            }
        }
    }

    private void OnDisable()
    {
        if (_lastBehaviour != null)
        {
            _lastBehaviour.Terminate();
        }
    }

    private void SelectBehaviour()
    {
        // Only a behaviour that is still executing counts as current, so a finished one can be
        // replaced by any candidate.
        BaseBehaviour current = _lastBehaviour != null && _lastBehaviour.isExecuting ? _lastBehaviour : null;
        if (_behaviours == null || (current != null && !current.CanBeInterrupted()))
        {
            return;
        }
        // A sorted copy leaves the serialized list in its own order. The highest priority comes
        // first, and ties go to the higher sub-priority.
        _ordered.Clear();
        _ordered.AddRange(_behaviours);
        _ordered.RemoveAll(b => b == null);
        _ordered.Sort((a, b) => a._priority != b._priority ? b._priority.CompareTo(a._priority) : b._subPriority.CompareTo(a._subPriority));
        foreach (BaseBehaviour behaviour in _ordered)
        {
            // Because the list is sorted, once a candidate ranks at or below the current
            // behaviour, no later candidate can outrank it, so the current one keeps running. For
            // example, with current 5/2, a candidate of 5/2 or 4/9 ends the search, but 5/3 may
            // replace it.
            if (current != null && (behaviour._priority < current._priority || (behaviour._priority == current._priority && behaviour._subPriority <= current._subPriority)))
            {
                return;
            }
            if (behaviour != current && behaviour.isActiveAndEnabled && behaviour.CanExecute())
            {
                ChangeBehaviour(behaviour);
                return;
            }
        }
    }

    private void ChangeBehaviour(BaseBehaviour next)
    {
        // The old behaviour is interrupted before the new one initiates, and listeners receive the
        // new one only after it has become current.
        if (_lastBehaviour != null && _lastBehaviour.isExecuting)
        {
            _lastBehaviour.Interrupt();
        }
        next.Initiate();
        _lastBehaviour = next;
        if (BehaviourChanged != null)
        {
            BehaviourChanged(next);
        }
    }

    public void AddBehaviourFlag(BehaviourFlag flag)
    {
        _flags |= flag;
    }

    public void RemoveBehaviourFlag(BehaviourFlag flag)
    {
        _flags &= ~flag;
    }

    /// <summary>
    /// Returns true only when every bit in flags is set, so passing no bits returns true.
    /// </summary>
    public bool HasBehaviourFlags(BehaviourFlag flags)
    {
        return (_flags & flags) == flags;
    }

    public void TriggerBehaviourEvent(BehaviourEventType behaviourEvent)
    {
        if (BehaviourEvent != null)
        {
            BehaviourEvent(behaviourEvent);
        }
    }

    public void TakeControlOfAnimation()
    {
        animationControlTaken = true;
    }

    public void ReturnControlOfAnimation()
    {
        // Handing control back lets the running behaviour reapply its animation straight away.
        animationControlTaken = false;
        if (_lastBehaviour != null && _lastBehaviour.isExecuting)
        {
            _lastBehaviour.UpdateAnimation();
        }
    }
}
