/*
 * Tracks the boat's position in 2D map space and moves it along the nav map's waypoint path while
 * the TEMP_BOAT_NAVIGATING flag is set. On Awake it picks the map scene, which the first override
 * with a set flag can replace, and loads it additively unless the current level is the start menu.
 * It then waits for the NavMap in that scene to call RegisterNavMap. Each Update finds the current
 * path segment from BoatMovementManager's progress, places the boat on it, adds to the traveled
 * units, and fires discovery and arrival events for travel nodes the boat has passed. Writing
 * boatPosition or unitsTraveled saves the game through SaveManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DebugExtensions.Logging;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NavSystem : BaseSystem {

    /// <summary>
    /// Checked in list order in Awake and only the first entry whose flag is set is applied, so put
    /// more specific overrides first.
    /// </summary>
    public List<ConditionalMapScene> _mapSceneOverride = new List<ConditionalMapScene> ();

    public SceneField _mapScene;

    /// <summary>
    /// Cast to float in Update, where it scales map-space distance into traveled units.
    /// </summary>
    public BalanceDataProperty _travelDistancePerUnit;

    public ActionDelegate<Action<float>> UnitTraveledChanged = new ActionDelegate<Action<float>> ();
    public ActionDelegate<Action> TravelStarted = new ActionDelegate<Action> ();
    public ActionDelegate<Action> NavSystemShouldUpdate = new ActionDelegate<Action> ();
    public ActionDelegate<Action> RegisteredNavMap = new ActionDelegate<Action> ();
    /// <summary>
    /// Checked every frame in Update against the boat's progress; each node's reached flag makes
    /// its one-shot events fire only once.
    /// </summary>
    List<NavTravelNode> _navTravelNodes = new List<NavTravelNode> ();
    /// <summary>
    /// The whole trip's endpoints; when origin equals destination, no trip is planned.
    /// </summary>
    Vector2 _origin;
    Vector2 _destination;
    /// <summary>
    /// Endpoints of the segment currently being sailed, set by UpdateCurrentWaypoints and used to
    /// place the boat by interpolation.
    /// </summary>
    Vector2 _currentOriginWaypoint;
    Vector2 _currentDestinationWaypoint;

    Vector2 _boatPosition;
    float _unitsTraveled;

    Vector2 _boatPositionBeforeTravel;

    public Vector2 BoatPositionBeforeTravel { 
        get { return _boatPositionBeforeTravel; }
        set { _boatPositionBeforeTravel = value; }
    }

    bool _forceTravel;

    public Action NavigationStarted;
    public Action NavigationStopped;

    public NavMap _navMap;

    /// <summary>
    /// Holds unitsTraveled as it was at the end of the previous Update, so _unitsAdvancedThisFrame
    /// is the per-frame difference.
    /// </summary>
    private float _lastFrameBoat1DPos;

    public float _unitsAdvancedThisFrame;

    /// <summary>
    /// Scene path of a level left before any map was registered; an empty string means none is
    /// pending.
    /// </summary>
    string _delayedBoatLocation = "";

    public void SetNavMapController(PlayerController controller)
    {
        // Requires a registered map; with none, _navMap is null and this throws.
        _navMap.PlayerController = controller;
    }

    public void RegisterNavMap(NavMap navMap)
    {
        _navMap = navMap;
        // Listeners run before the endpoints below are reset, so during the callback they still
        // hold their previous values.
        ActionDelegateOverride.Invoke(RegisteredNavMap);
        // Collapses any trip to the current boat position, so a newly registered map starts with
        // no travel in progress.
        _origin = _destination = _currentOriginWaypoint = _currentDestinationWaypoint = boatPosition;

        if (_delayedBoatLocation != "")
        {
            // Deferred until now because the string overload looks the path up in _navMap.
            UpdateBoatPosition(_delayedBoatLocation);
            _delayedBoatLocation = "";
        }
    }


    public bool HasNavMap()
    {
        return _navMap != null;
    }

    public override void Awake()
    {
        base.Awake();
        foreach (ConditionalMapScene pair in _mapSceneOverride)
        {
            if (GameFlagManager.GetInstance().HasFlag(pair.flag))
            {
                _mapScene = pair.scene;
                _travelDistancePerUnit = pair.travelDistancePerUnit;
                break;
            }
        }

        // Makes this instance the global one that NavTrajectory and UpdateCurrentWaypoints read
        // through GameUtil.
        GameUtil.NavSystem = this;

        LevelTransitioner.GetInstance().CurrentLevelChanged += OnCurrentLevelChanged;
        LevelTransitioner.GetInstance().LeavingLevel += OnLeavingLevel;

        TryLoadNavMap();

        TriggerNavSystemShouldUpdate();
    }

    /// <summary>
    /// Writes the fields directly, bypassing the property setters, so loading state does not
    /// trigger Save or UnitTraveledChanged.
    /// </summary>
    public void InitiateNavSystem(Vector2 position, float unitTraveled)
    {
        _boatPosition = position;
        _origin = _destination = _currentOriginWaypoint = _currentDestinationWaypoint = _boatPosition;
        _unitsTraveled = unitTraveled;
    }

    public Vector2 origin
    {
        get { return _origin; }
        set { _origin = value; }
    }

    public Vector2 destination
    {
        get { return _destination; }   
        set { _destination = value; } 
    }

    public Vector2 currentDestinationWaypoint
    {
        get { return _currentDestinationWaypoint; }
        set { _currentDestinationWaypoint = value; }
    }

    public Vector2 currentOriginWaypoint
    {
        get { return _currentOriginWaypoint; }
        set { _currentOriginWaypoint = value; }
    }

    public bool forceTravel
    {
        get { return _forceTravel; }
        set { _forceTravel = value; }
    }

    /// <summary>
    /// Every assignment saves, and Update assigns it on every navigating frame.
    /// </summary>
    public Vector2 boatPosition { get{return _boatPosition;} private set
        {
            _boatPosition = value;
            Save();
        }}
    public float unitsTraveled { get{ return _unitsTraveled;} set
        {
            _unitsTraveled = value;
            Save();
            ActionDelegateOverride.Invoke(UnitTraveledChanged, _unitsTraveled);
        }}

    /// <summary>
    /// Uses the current segment when one is set, treating a zero destination waypoint as unset;
    /// otherwise it falls back to the whole trip, or points right when the trip has zero length.
    /// </summary>
    public Vector2 direction
    {
        get{
            if(_currentDestinationWaypoint != Vector2.zero)
            {
                return (_currentDestinationWaypoint - _currentOriginWaypoint).normalized;
            }

            if(_destination == _origin)
            {
                //initializing a travel
                //return stella's right
                return Vector2.right;
            }

            return (_destination - _origin).normalized;
        }
    }

    public List<NavTravelNode> navTravelNodes { get{ return _navTravelNodes; } set { _navTravelNodes = value; } }

    private void TryLoadNavMap()
    {
        // The loaded check prevents a second additive copy of the map scene when the level changes
        // again.
        if (!GameUtil.IsSceneLoaded(_mapScene) && LevelTransitioner.GetInstance().CurrentLevel != null)
        {
            LevelSettings level = LevelTransitioner.GetInstance().CurrentLevel;
            if (!level.IsLevel("StartMenu"))
            {
                SceneManager.LoadScene(_mapScene, LoadSceneMode.Additive);
            }
        }
    }

    void OnCurrentLevelChanged()
    {
        TryLoadNavMap();
        // Only entering the level named TravelScene asks listeners to refresh the nav system.
        if (LevelTransitioner.GetInstance().CurrentLevel.levelName == "TravelScene")
        {
            TriggerNavSystemShouldUpdate();
        }
    }

    void OnLeavingLevel()
    {
        // Uses the level being left; if no map is registered yet, the path is stored and applied
        // in RegisterNavMap.
        Scene currentLevelScene = LevelTransitioner.GetInstance().CurrentLevel.gameObject.scene;

        if (_navMap)
        {
            UpdateBoatPosition(currentLevelScene.path);
        }
        else
        {
            _delayedBoatLocation = currentLevelScene.path;
        }

    }

    public void UpdateBoatPosition(string scenePath)
    {
        // An empty path is ignored. Otherwise a path such as "Assets/Scenes/Island.unity" becomes
        // "Scenes/Island", the form that the map's GetDestination lookup uses.
        if (scenePath != "")
        {
            // remove the unnescessary string to convert from file path to build name
            scenePath = scenePath.Replace("Assets/", "");
            scenePath = scenePath.Replace(".unity", "");

            NavDestination destination = _navMap.GetDestination(scenePath);
            // A path with no matching destination leaves the boat where it is.
            if (destination)
            {
                UpdateBoatPosition(GetDestinationPosition(destination));
            }
        }
    }

    public void UpdateBoatPosition(Vector2 newBoatPosition)
    {
        // Collapses the trip onto the new point; the boatPosition setter saves the game.
        boatPosition = _origin = _destination = _currentOriginWaypoint = _currentDestinationWaypoint = newBoatPosition;
    }
    
    public void ResetNavigation()
    {
        // Forced travel keeps the planned destination when the nodes are rebuilt; otherwise nodes
        // are rebuilt for a zero-length trip at the origin.
        if(forceTravel)
        {
            _navMap.ResetTravelNodes(_origin, _destination, _navTravelNodes);
        }
        else
        {
            _navMap.ResetTravelNodes(_origin, _origin, _navTravelNodes);
        }
    }

    /// <summary>
    /// Pass false to resume a trip already under way: the flag and events are still raised, but the
    /// boat is not moved back to the origin and NavigationStarted does not fire.
    /// </summary>
    public void StartNavigation(bool newTravel = true)
    {
        GameUtil.AddTempFlag(GameFlag.TEMP_BOAT_NAVIGATING);
        GameUtil.EventManager.FireEvent(GameEventType.TRAVEL_STARTED);
        LogExtensions.PlayerLog(string.Format("Starting navigation to {0}", destination));

        GameUtil.BoatStopperManager.PlayerLogBoatStoppers();
        
        ActionDelegateOverride.Invoke(TravelStarted);

        if (newTravel){
            boatPosition = _origin;
            NavigationStarted?.Invoke();
        }
    }

    public void StopNavigation()
    {
        GameUtil.RemoveTempFlag(GameFlag.TEMP_BOAT_NAVIGATING);
        GameUtil.EventManager.FireEvent(GameEventType.TRAVEL_ENDED);

        // Freezes the boat at the point on the path matching the progress at the moment of
        // stopping, then collapses the trip onto that point.
        float progress = UpdateCurrentWaypoints();

        boatPosition = Vector2.Lerp(_currentOriginWaypoint, _currentDestinationWaypoint, progress);
        _origin = _destination = _currentOriginWaypoint = _currentDestinationWaypoint = boatPosition;
        NavigationStopped?.Invoke();

        if (_navMap)
        {
            _navMap.ResetTravelNodes(_origin, _origin, _navTravelNodes);
        }
    }

    public NavDestination GetDestination(Scene scene)
    {
        if (_navMap == null)
        {
            return null;
        }
        string scenePath = scene.path;
        scenePath = scenePath.Replace("Assets/", "");
        scenePath = scenePath.Replace(".unity", "");

        return _navMap.GetDestination(scenePath);
    }

    /// <summary>
    /// Returns -1 when there is no BoatMovementManager; callers compare this against node progress
    /// and segment fractions.
    /// </summary>
    public float GetNavigationProgress()
    {
        BoatMovementManager boat = GameUtil.BoatMovementManager;
        if (boat == null)
        {
            return -1;
        }
        return boat.progress;
    }

    /// <summary>
    /// Returns -1 when there is no BoatMovementManager, which also keeps the travel-length check in
    /// Update false.
    /// </summary>
    public float GetTravelLength()
    {
        BoatMovementManager boat = GameUtil.BoatMovementManager;
        if (boat == null)
        {
            return -1;
        }
        return boat._movementLength;
    }

    /// <summary>
    /// Maps overall progress from 0 to 1 onto one segment and returns the fraction along that
    /// segment. Example: origin (0,0), waypoints (3,0) and (3,4), TotalPathLength 7, progress 0.6.
    /// The first segment covers up to 3/7≈0.43, which is not enough; the second covers up to 1, so
    /// the result is (0.6-0.43)/(1-0.43)=0.3 on (3,0)-(3,4), placing the boat at (3,1.2). If no
    /// segment matches, such as progress 1 or -1, the current waypoints stay unchanged and the last
    /// computed fraction is returned; with no waypoints, 0 is returned.
    /// </summary>
    public float UpdateCurrentWaypoints()
    {
        //find the current "2D line" thats being traveled depending on total progress
        float totalLength = 0;
        float justAccounted = 0;
        float progress = 0;
        for (int i = 0; i < GameUtil.NavSystem._navMap.Waypoints.Count; i++)
        {
            Vector2 start = i == 0 ? GameUtil.NavSystem._origin : GameUtil.NavSystem._navMap.Waypoints[i - 1];
            Vector2 end = GameUtil.NavSystem._navMap.Waypoints[i];
            float d = Vector2.Distance(start, end);
            float upToEnd = (d + totalLength) / GameUtil.NavSystem._navMap.TotalPathLength;
            progress = (GetNavigationProgress() - justAccounted) / (upToEnd - justAccounted);
            
            if (GetNavigationProgress() >= justAccounted && GetNavigationProgress() < upToEnd)
            {
                _currentOriginWaypoint = start;
                _currentDestinationWaypoint = end;
                return progress;
            }

            totalLength += d;
            justAccounted = upToEnd;
        }

        return progress;
    }

    public void Update()
    {
        if(!_navMap)
        {
            return;
        }

        if(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING))
        {
            Vector2 previousBoatPosition = boatPosition;

            float progress = UpdateCurrentWaypoints();
            boatPosition = Vector2.Lerp(_currentOriginWaypoint, _currentDestinationWaypoint, progress);
            // Map distance moved this frame times the balance value; for example, a 0.5 map-unit
            // step with a value of 10 adds 5 units.
            unitsTraveled += (boatPosition - previousBoatPosition).magnitude * (float)_travelDistancePerUnit;

            if (GameUtil.GameStatsRecorder != null)
            {
                GameUtil.GameStatsRecorder._gameStats.unitsTraveled += (boatPosition - previousBoatPosition).magnitude * (float)_travelDistancePerUnit;
            }
        }
 

        // Computed on every frame, including frames when the boat is not navigating.
        _unitsAdvancedThisFrame = unitsTraveled - _lastFrameBoat1DPos;

        // While the map is open, node events are not processed; nodes already passed are picked up
        // on the first frame after it closes.
        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_NAVIGATION_MAP_VISIBLE))
        {
            for (int i = 0; i < _navTravelNodes.Count; i++)
            {
                // Every node at or behind the current progress is revisited each frame, so each
                // branch below needs its own guard against repeating.
                if (GetNavigationProgress() >= _navTravelNodes[i].progress)
                {

                    // Guarded by the destination lacking KNOWN visibility rather than by reached.
                    if (_navTravelNodes[i].type == NavTravelNodeType.DESTINATION_FAR && !_navTravelNodes[i].destination.HasVisibility(NavVisibility.KNOWN))
                    {
                        _navTravelNodes[i].destination.AddVisibility(NavVisibility.REVEALED);
                        GameUtil.EventManager.FireEvent(GameEventType.DESTINATION_LEARNED,
                            new DestinationGameEventParams(_navTravelNodes[i].destination));

                    }
                    else if (_navTravelNodes[i].type == NavTravelNodeType.DESTINATION)
                    {
                        if (!_navTravelNodes[i].destination.HasVisibility(NavVisibility.DISCOVERED))
                        {
                            _navTravelNodes[i].destination.AddVisibility(NavVisibility.DISCOVERED);

                            GameUtil.EventManager.FireEvent(GameEventType.DESTINATION_DISCOVERED,
                                new DestinationGameEventParams(_navTravelNodes[i].destination));
                        }

                        // Skips nodes at progress 0, which is the trip start, and trips whose
                        // length is not above 1.
                        if (_navTravelNodes[i].reached == false && _navTravelNodes[i].progress > 0 && GetTravelLength() > 1)
                        {
                            GameUtil.EventManager.FireEvent(GameEventType.DESTINATION_REACHED, new DestinationGameEventParams(_navTravelNodes[i].destination));
                        }
                    }
                    else if (_navTravelNodes[i].type == NavTravelNodeType.NAVIGATION_OBJECT)
                    {
                        if (!_navTravelNodes[i].reached)
                        {
                            GameUtil.EventManager.FireEvent(GameEventType.NAV_OBJECT_REACHED, new NavObjectReachedGameEventParams(_navTravelNodes[i].navObject));
                        }
                    }

                    // Set after the checks above, so the reached-gated events fire on the first
                    // frame the node is passed and never again.
                    if (_navTravelNodes[i].reached == false)
                    {
                        _navTravelNodes[i].reached = true;
                    }
                }
            }
        }
 
        // Runs on every frame that has a map, whether the boat is navigating or not.
        _navMap.UpdateBoatTriggers();

        _lastFrameBoat1DPos = unitsTraveled;

    }

    public Vector2 GetDestinationPosition(NavDestination destination)
    {
        // Map space is measured from the destination holder's position; the two conversion methods
        // below apply and undo the same offset, and z is dropped.
        return destination.transform.position - _navMap._destinationHolder.transform.position;
    }

    public Vector2 ConvertWorldPositionToMapSpace(Vector3 worldPosition)
    {
        return worldPosition - _navMap._destinationHolder.transform.position;
    }

    public Vector2 ConvertMapPositionToWorldSpace(Vector2 mapPosition)
    {
        return mapPosition + (Vector2)_navMap._destinationHolder.transform.position;
    }

    public NavDestination GetClosestDestination()
    {
        return _navMap.GetClosestDestination(_boatPosition);
    }

    public NavDestination GetClosestDestination(NavVisibility navVisibility)
    {
        return _navMap.GetClosestDestination(_boatPosition, true, navVisibility);
    }

    private void TriggerNavSystemShouldUpdate()
    {
        ActionDelegateOverride.Invoke(NavSystemShouldUpdate);
    }

    public bool isTravelling
    {
        get{
            return GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING);
        }
    }

    public override void Load()
    {
        SaveManager.GetInstance().CurrentSaveGame.LoadNavSystem(this);
    }

    public override void Save()
    {
        SaveManager.GetInstance().CurrentSaveGame.SaveNavSystem(this);
    }

    public void AddDestinationVisibility(string destinationPath, NavVisibility visibility, bool fireEvent = true)
    {
        // Runs as a coroutine, so the change may land several frames later if the map is not yet
        // registered.
        StartCoroutine(AddDestinationVisibilityAsync(destinationPath, visibility, fireEvent));
    }

    public void AddDestinationVisibility(NavDestinationVisibilityChange change)
    {
        AddDestinationVisibility(change._destination, change._visibility, !change._doNotFireEvent);
    }

    /// <summary>
    /// Waits until a map is registered; when it had to wait, it waits one extra frame before
    /// looking up the destination.
    /// </summary>
    public IEnumerator AddDestinationVisibilityAsync(string destinationPath, NavVisibility visibility, bool fireEvent = true)
    {
        bool navMapWasNull = false;
        while (_navMap == null)
        {
            navMapWasNull = true;
            yield return null;
        }

        if (navMapWasNull)
        {
            // incase the nav map was not initialized but cutscene started immedietly, we want to add 1 frame
            // of delay before busy wait since nav marks are created in the next frame's update.
            yield return null;
        }

        NavDestination destination = _navMap.GetDestination(destinationPath);
        if (destination)
        {
            destination.AddVisibility(visibility, fireEvent, false);
        }
        else {
            Debug.LogWarning("Trying to change visibility of inexisiting destination: " + destinationPath);
        }

    }

    /// <summary>
    /// Unlike the Add methods, this does not wait for a map: it returns false when no map or no
    /// matching destination exists.
    /// </summary>
    public bool HasDestinationVisibility(string destinationPath, NavVisibility visibility)
    {
        if (!_navMap)
        {
            return false;
        }
        NavDestination destination = _navMap.GetDestination(destinationPath);
        return destination != null && destination.HasVisibility(visibility);
    }

}
