/*
 * A boat blocker that holds until a navigation destination reaches a required visibility.
 * Initialize sets the destination and parallax object. On each visibility change, once that level
 * is reached, the object deactivates itself, and OnDisable then unregisters both the blocker and
 * the event subscription.
 */
using UnityEngine;

public class NavDiscoveryBoatBlocker : ParallaxObjectBoatBlocker
{
    NavDestination _navDestination;
    NavVisibility _visbility;

    protected override void OnEnable() {
        base.OnEnable();
        GameUtil.EventManager.SubscribeToEvent(GameEventType.DESTINATION_VISIBLITY_CHANGED, OnVisibilityChanged);
    }

    protected override void OnDisable() {
        base.OnDisable();
        GameUtil.EventManager.UnsubscribeToEvent(GameEventType.DESTINATION_VISIBLITY_CHANGED, OnVisibilityChanged);
    }

    public void Initialize(NavDestination navDestination, NavVisibility requiredVisbility, ParallaxObject parallaxObject)
    {
        _parallaxObject = parallaxObject;
        _navDestination = navDestination;
        _visbility = requiredVisbility;
    }

    void OnVisibilityChanged(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if(_navDestination.HasVisibility(_visbility)) {
            gameObject.SetActive(false);
        }
    }
}
