/*
 * Shows the _toggleOn objects and hides the _toggleOff ones when GameUtil.CollectionsManager
 * reports available rewards, and does the reverse otherwise. The check runs on each enable and,
 * when _testOnMapOpened is set, on every MAP_OPENED event.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleWhenCollectionRewardAvailable : MonoBehaviour
{
    public List<GameObject> _toggleOn;
    public List<GameObject> _toggleOff;
    public bool _testOnMapOpened = true;
    
    public bool _hasAvailableRewards;
    
    /// <summary>
    /// Subscribing in Awake and unsubscribing in OnDestroy keeps the handler running while this
    /// object is inactive, so the objects are refreshed when the map opens.
    /// </summary>
    private void Awake()
    {
        if(_testOnMapOpened)
        {
            GameUtil.EventManager.SubscribeToEvent(GameEventType.MAP_OPENED, MapOpened);
        }
    }

    private void OnDestroy()
    {
        if(_testOnMapOpened)
        {
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.MAP_OPENED, MapOpened);
        }
    }

    public void OnEnable()
    {
        ToggleGameobjects();
    }

    private void ToggleGameobjects() 
    {
        _hasAvailableRewards = GameUtil.CollectionsManager.HasRewardsAvailable();
        
        foreach (GameObject go in _toggleOn)
        {
            go.SetActive(_hasAvailableRewards);
        }

        foreach (GameObject go in _toggleOff)
        {
            go.SetActive(!_hasAvailableRewards);
        }
    }

    private void MapOpened(GameEventType gameEvent, IGameEventParams eventParams) 
    {
        ToggleGameobjects();
    }
}
