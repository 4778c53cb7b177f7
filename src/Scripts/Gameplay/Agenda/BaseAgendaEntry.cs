// Base of agenda entries: what a character does, where (its target) and when (the IAgendaConditions on it and its children).
using System;
using UnityEngine;

/// <summary>
/// The Agenda checks GetAvailability and then calls Initiate or Terminate; callers report arrival
/// and departure through HasReachedTargetPosition and LeftTargetPosition, each raising its event
/// once per change.
/// </summary>
public class BaseAgendaEntry : MonoBehaviour
{
    public SearchableAgendaTarget _target = new SearchableAgendaTarget();
    public Vector2 _lookAt;
    public bool _AllowVerticalSurfaces;

    protected Agenda _agenda;
    protected WorldAgendaTarget _activeTarget;

    public event Action<BaseAgendaEntry> Started;
    public event Action<BaseAgendaEntry> Ended;
    public event Action<BaseAgendaEntry> IsAtPosition;
    public event Action<BaseAgendaEntry> LeftPosition;

    public bool isActive { get; private set; }

    public bool isAtPosition { get; private set; }

    public bool justInitialized { get; internal set; }

    /// <summary>
    /// Resolved lazily and cached; UpdateAgenda sets it directly.
    /// </summary>
    public Agenda agenda => _agenda != null ? _agenda : (_agenda = GetComponentInParent<Agenda>());

    public WorldAgendaTarget activeTarget => _activeTarget;

    public AgendaTarget agendaTarget => _target != null ? _target.target : AgendaTarget.NONE;

    public Vector2 lookAt => _lookAt;

    public void UpdateAgenda(Agenda agenda)
    {
        _agenda = agenda;
    }

    public virtual AgendaEntryAvailabilityResult GetAvailability()
    {
        if (!isActiveAndEnabled || agenda == null)
        {
            return AgendaEntryAvailabilityResult.UNAVAILABLE;
        }

        // A condition counts only for the entry nearest above it, so conditions of nested entries
        // are skipped, and disabled Behaviour conditions are ignored; the first unmet condition
        // makes the entry unavailable.
        foreach (IAgendaCondition condition in GetComponentsInChildren<IAgendaCondition>())
        {
            Component component = condition as Component;
            if ((component is Behaviour behaviour && !behaviour.enabled) || (component != null && component.GetComponentInParent<BaseAgendaEntry>() != this))
            {
                continue;
            }
            if (!condition.IsConditionMet(_agenda))
            {
                return AgendaEntryAvailabilityResult.FAILED_CONDITION;
            }
        }

        // An entry with a real target needs either a locked target that is still active or one
        // PeekAgendaTarget can find; SELF, NONE or no target need no search.
        if (!AutomaticTarget() && (_activeTarget == null || !_activeTarget.gameObject.activeInHierarchy)
            && GameUtil.AgendaTargetManager.PeekAgendaTarget(_target, _agenda._spiritType, this, true) == null)
        {
            return AgendaEntryAvailabilityResult.NO_TARGET;
        }

        return AgendaEntryAvailabilityResult.AVAILABLE;
    }

    protected virtual bool AutomaticTarget()
    {
        return _target == null || _target.target == AgendaTarget.SELF || _target.target == AgendaTarget.NONE;
    }

    public virtual Vector2 GetTargetPosition()
    {
        // Falls back to the entry's own position when no target is locked, as with automatic
        // targets.
        return _activeTarget != null ? _activeTarget.transform.position : transform.position;
    }

    public virtual bool TargetMoving()
    {
        return justInitialized;
    }

    public virtual bool GroundedTarget()
    {
        return true;
    }

    public virtual string GetAnimationName()
    {
        return null;
    }

    public void HasReachedTargetPosition()
    {
        // Fires IsAtPosition once per arrival and only while active; LeftTargetPosition clears the
        // flag so a later arrival fires again.
        if (!isActive || isAtPosition)
        {
            return;
        }
        isAtPosition = true;
        HasReachedTargetPositionInternal();
        IsAtPosition?.Invoke(this);
    }

    public virtual void HasReachedTargetPositionInternal()
    {
    }

    public void LeftTargetPosition()
    {
        if (!isAtPosition)
        {
            return;
        }
        isAtPosition = false;
        LeftPosition?.Invoke(this);
    }

    internal void Initiate()
    {
        // The position and justInitialized flags reset on every start, and InitiateInternal runs
        // before Started so listeners already see the locked target.
        isActive = true;
        isAtPosition = false;
        justInitialized = true;
        InitiateInternal();
        Started?.Invoke(this);
    }

    internal void Terminate()
    {
        // Guarded so repeated calls, such as the one from OnDisable, release the target and raise
        // Ended at most once per start.
        if (!isActive)
        {
            return;
        }
        TerminateInternal();
        isActive = false;
        isAtPosition = false;
        justInitialized = false;
        Ended?.Invoke(this);
    }

    protected virtual void InitiateInternal()
    {
        if (!AutomaticTarget())
        {
            _activeTarget = GameUtil.AgendaTargetManager.LockAgendaTarget(_target, agenda._spiritType, this);
        }
    }

    protected virtual void TerminateInternal()
    {
        // Gives back the lock taken in InitiateInternal and forgets it, so GetTargetPosition falls
        // back to the entry's own position.
        GameUtil.AgendaTargetManager.ReleaseAgendaTarget(_activeTarget, this);
        _activeTarget = null;
    }

    private void OnDisable()
    {
        // Disabling the entry ends it at once; the Agenda then finds it unavailable, and if it was
        // the active entry, its Terminate call does nothing and the next entry is picked.
        Terminate();
    }
}
