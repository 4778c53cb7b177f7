/*
 * Narrows the interaction entry's availability: after the base checks pass, a target whose
 * response is an NPCDummyMinigame that cannot craft anything for the agenda's character makes the
 * entry FAILED_CONDITION.
 */
using UnityEngine;

public class ProduceItemsAgendaEntry : InteractAgendaEntry
{
    public override AgendaEntryAvailabilityResult GetAvailability()
    {
        AgendaEntryAvailabilityResult availability = base.GetAvailability();
        if (availability != AgendaEntryAvailabilityResult.AVAILABLE)
        {
            return availability;
        }

        // Resolves the target the same way the base does, preferring an active current target.
        WorldAgendaTarget target = _activeTarget != null && _activeTarget.gameObject.activeInHierarchy ? _activeTarget : GameUtil.AgendaTargetManager.PeekAgendaTarget(_target, _agenda._spiritType,this, true);
        
        if (target != null && target._interactWith != null && target._interactWith._interactionResponse is NPCDummyMinigame &&
            !(target._interactWith._interactionResponse as NPCDummyMinigame).CanCraftSomething(_agenda.character))
        {
            return AgendaEntryAvailabilityResult.FAILED_CONDITION;
        }

        return AgendaEntryAvailabilityResult.AVAILABLE;
    }
}
