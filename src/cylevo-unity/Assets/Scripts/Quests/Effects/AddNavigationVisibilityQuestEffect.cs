/*
 * Applying it hands each listed visibility change to the nav system in list order.
 */
using System.Collections.Generic;

public class AddNavigationVisibilityQuestEffect : ActiveQuestEffect
{
    public List<NavDestinationVisibilityChange> _addDestinationVisbilities = new List<NavDestinationVisibilityChange>();

    public override void ApplyEffect()
    {
        // An empty list applies nothing.
        for (int i = 0; i < _addDestinationVisbilities.Count; i++)
        {
            GameUtil.NavSystem.AddDestinationVisibility(_addDestinationVisbilities[i]);
        }
    }
}
