/*
 * Always available, targets automatically, and aims at the object's own position, so the owner
 * simply stays where it is.
 */
using UnityEngine;

public class DoNothingAgendaEntry : BaseAgendaEntry
{
    protected override bool AutomaticTarget()
    {
        return true;
    }

    public override Vector2 GetTargetPosition()
    {
        return transform.position;
    }

    public override AgendaEntryAvailabilityResult GetAvailability()
    {
        return AgendaEntryAvailabilityResult.AVAILABLE;
    }
}
