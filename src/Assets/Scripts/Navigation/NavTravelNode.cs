/*
 * Marks where something happens along a travel's progress: a destination or fog-of-war trigger, a
 * nav object, or a zone spanning a start and an end. Point nodes set end equal to progress, and
 * every node starts unreached. The typed properties cast nodeObject with as, so each returns null
 * unless the node holds that kind.
 */
using UnityEngine;

public class NavTravelNode
{
    public float progress;
    public float end;
    public NavTravelNodeType type;
    public MonoBehaviour nodeObject;
    public bool reached;

    public NavTravelNode(float aProgress, NavDestination aDestination, NavDestinationTriggerType aType)
    {
        progress = aProgress;
        end = aProgress;
        nodeObject = aDestination;
        // Any trigger type other than FOG_OF_WAR becomes DESTINATION_REACHED.
        type = (aType == NavDestinationTriggerType.FOG_OF_WAR) ? NavTravelNodeType.FOG_OF_WAR : NavTravelNodeType.DESTINATION_REACHED;
        reached = false;
    }

    public NavTravelNode(float aProgress, NavObject aNavObject)
    {
        progress = aProgress;
        end = aProgress;
        type = NavTravelNodeType.NAVIGATION_OBJECT;
        nodeObject = aNavObject;
        reached = false;
    }

    public NavTravelNode(float aStart, float aEnd, NavZone aNavZone)
    {
        progress = aStart;
        end = aEnd;
        type = NavTravelNodeType.NAVIGATION_ZONE;
        nodeObject = aNavZone;
        reached = false;
    }

    public NavDestination destination
    {
        get { return nodeObject as NavDestination; }
    }
    public NavObject navObject
    {
        get { return nodeObject as NavObject; }
    }
    public NavZone navZone
    {
        get { return nodeObject as NavZone; }
    }
}
