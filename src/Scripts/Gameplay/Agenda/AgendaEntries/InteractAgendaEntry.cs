/*
 * Tracks whether the NPC has reached its interaction spot, and allows the entry only while a
 * usable interaction object exists.
 */
using UnityEngine;

public class InteractAgendaEntry : BaseAgendaEntry
{
    private bool _atInteractPosition;

    protected override void InitiateInternal()
    {
        // Cleared on each initiation, so arrival from an earlier run does not carry over.
        _atInteractPosition = false;
        base.InitiateInternal();
    }

    public override void HasReachedTargetPositionInternal()
    {
        _atInteractPosition = true;
    }

    public override AgendaEntryAvailabilityResult GetAvailability()
    {
        AgendaEntryAvailabilityResult availability = base.GetAvailability();
        if (availability != AgendaEntryAvailabilityResult.AVAILABLE)
        {
            return availability;
        }

        // Prefers the current target while its GameObject is active in the hierarchy; otherwise it
        // asks the manager through PeekAgendaTarget.
        WorldAgendaTarget target = _activeTarget != null && _activeTarget.gameObject.activeInHierarchy ? _activeTarget : GameUtil.AgendaTargetManager.PeekAgendaTarget(_target,_agenda._spiritType, this,true);
        if (target != null && target._interactWith != null && target._interactWith.gameObject.activeInHierarchy)
        {
            return AgendaEntryAvailabilityResult.AVAILABLE;
        }

        return AgendaEntryAvailabilityResult.INTERACTION_UNAVAILABLE;
    }

    public bool AtInteractPosition()
    {
        return _atInteractPosition;
    }

    public bool CanInteract()
    {
        // Checks only the active target, not whether its objects are active.
        return _activeTarget != null && _activeTarget._interactWith != null;
    }
}
