/*
 * Runs the fast-travel map on top of the base nav-map response. Start fires the map toggle event
 * and records whether the boat is leaving a fast-travel point. StartNavigation turns that record
 * into a temporary flag before navigation begins. InteractEnd fires the toggle again and raises
 * OnMapClosed unless OnMapClose already did. It then removes the fast-travel map flag.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class FastTravelMapInteractionResponse : NavMapInteractionResponse
{
    /// <summary>
    /// Reused buffer for the overlap query; at most 20 hits are read.
    /// </summary>
    private Collider2D[] _results = new Collider2D[20];
    private RaycastHit2D[] _hitResults = new RaycastHit2D[20];
    /// <summary>
    /// Set by OnMapClose so InteractEnd does not raise OnMapClosed a second time.
    /// </summary>
    private bool _mapClosedCalled;
    private bool _hasStartedLeavingPoint;

    protected override void OnInteractionStart()
    {
        GameUtil.EventManager.FireEvent(GameEventType.TOGGLE_FAST_TRAVEL_MAP);
        base.OnInteractionStart();
        _mapClosedCalled = false;

        var sourcePoint = Vector2.zero;
        var withinPoint = false;
        
        // Finds colliders on layer 17 under the boat icon; the first one tagged FastTravelPoint
        // supplies the point position.
        var count = Physics2D.OverlapPointNonAlloc(GameUtil.NavSystem._navMap._boatIcon.transform.position, _results, 1 << 17);
        if (count > 0)
        {
            for (var i = 0; i < count; i++)
            {
                if (_results[i].CompareTag("FastTravelPoint"))
                {
                    withinPoint = true;
                    sourcePoint = _results[i].transform.position;
                    break;
                }
            }
        }

        // Example: an icon 0.5 units from the point's centre counts as leaving it. An icon within
        // 0.01 units counts as still on it, unless the Event_FastTravel scene is loaded.
        _hasStartedLeavingPoint = false;
        if ((withinPoint && Vector2.Distance(sourcePoint, GameUtil.NavSystem._navMap._boatIcon.transform.position) > 0.01f) || SceneManager.GetSceneByName("Event_FastTravel").isLoaded) //Event loaded means we came from a fast travel
        {
            _hasStartedLeavingPoint = true;
        }
    }

    public override void InteractEnd()
    {
        base.InteractEnd();
        
        GameUtil.EventManager.FireEvent(GameEventType.TOGGLE_FAST_TRAVEL_MAP);
        if (_mapClosedCalled == false)
        {
            OnMapClosed.Invoke();
        }

        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP);
    }

    /// <summary>
    /// Sets the flag before InteractEnd, so that call skips the second OnMapClosed.
    /// </summary>
    protected override void OnMapClose(GameEventType gameEventType, IGameEventParams eventParams)
    {
        OnMapClosed.Invoke();
        _mapClosedCalled = true;
        InteractEnd();
    }

    public void StartNavigation()
    {
        if (_hasStartedLeavingPoint)
        {
            GameUtil.AddTempFlag(GameFlag.TEMP_STARTED_LEAVING_FAST_TRAVEL_POINT);
        }
        
        GameUtil.NavSystem.StartNavigation(true);
        GameUtil.EventManager.FireEvent(GameEventType.START_FAST_TRAVEL);
        GameUtil.RemoveTempFlag(GameFlag.TEMP_BOAT_NAVIGATING);
    }

    public void StopNavigation()
    {
        GameUtil.NavSystem.StopNavigation();
    }
}
