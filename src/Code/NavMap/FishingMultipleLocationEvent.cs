/*
 * Disables all active location entities when a crafted-items event lists this fish type.
 * OnValidate forces the listened event to FISH_CAUGHT.
 */
using System;
public class FishingMultipleLocationEvent : MultipleLocationEntity
{
    public ItemData _fishType;

    void OnValidate()
    {
        _disableOnGameEvent = GameEventType.FISH_CAUGHT;
    }

    protected override void OnGameEvent(GameEventType eventType, IGameEventParams param)
    {
        var eventParam = param as CraftItemsGameEventParams;
        if (eventParam.items.Contains(_fishType))
        {
            DisableAllActiveEntities();
        }
    }
}
