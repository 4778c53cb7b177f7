/*
 * Loads and unloads the scenes that belong to the navigation path, and places their parallax
 * objects so they line up with the boat's travel progress. The first setup runs in Start when no
 * level transition is active. Otherwise it runs in StartSetupAsync, where this object registers
 * with the level transitioner as an extra loader. Each setup stops the boat, resets navigation,
 * then runs either StartTravel or LoadTravel. LoadTravel keeps or unloads the scenes it loaded
 * before, loads the missing ones additively, and passes each through PrepareSceneLoaded to add its
 * parallax modules. The boat is released only after all loads finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SetupNavigationScene : MonoBehaviour, IAdditionalLoader
{
    public ParallaxManager _movementManager;
    public BoatMovementManager _moveBoat;
    /// <summary>
    /// Pairs each additively loaded scene with the node object that requested it. This list
    /// persists across LoadTravel calls, so a later call can keep a matching scene instead of
    /// reloading it.
    /// </summary>
    private List<(MonoBehaviour, Scene)> _loadedScenes = new List<(MonoBehaviour, Scene)>();
    /// <summary>
    /// Holds the nav travel nodes that have not yet been bound to a loaded scene;
    /// PrepareSceneLoaded removes each node it uses.
    /// </summary>
    private List<NavTravelNode> _nodesToLoad = new List<NavTravelNode>();
    /// <summary>
    /// Reported to the level transitioner through IsAdditionalLoadingDone. It is false from
    /// StartSetupAsync until StartSetup reaches its end.
    /// </summary>
    private bool _isDone;

    private void Awake()
    {
        // When a level transition reaches its last loading step, it triggers the asynchronous
        // setup path instead of Start's direct path.
        LevelTransitioner.GetInstance().FinalAdditionalLevelLoad += StartSetupAsync;
    }

    private IEnumerator Start()
    {
        // During a transition, setup comes from FinalAdditionalLevelLoad instead, so it is not run
        // twice.
        if (!LevelTransitioner.GetInstance().isLoading)
        {
            yield return StartSetup();
        }
    }

    private void OnDestroy()
    {
        LevelTransitioner.GetInstance().FinalAdditionalLevelLoad -= StartSetupAsync;
        GameUtil.NavSystem.NavigationStarted -= StartTravelStarter;
    }

    public void StartSetupAsync()
    {
        // This is cleared before registering, so the transitioner waits for the coroutine.
        _isDone = false;

        LevelTransitioner.GetInstance().AddAdditionalLoader(this);

        // The coroutine is started by name, so it could also be stopped with StopCoroutine by
        // name.
        StartCoroutine(nameof(StartSetup));
    }

    private IEnumerator StartSetup()
    {
        // Wait a frame so everything is loaded and has called its Awake() functions
        yield return null;
        // Delay subscribing to the event so because this script belongs to the navigation scene, which is loaded when players starts travelling.
        GameUtil.NavSystem.NavigationStarted += StartTravelStarter;

        // The boat is held still until LoadTravel finishes loading its scenes. The tiny movement
        // length is a placeholder until StartTravel sets the real one.
        _moveBoat._stopBoat = true;
        _moveBoat.progress = 0f;
        _moveBoat._movementLength = 0.1f;
        //Deactivate Navigation Nodes that are close to this boat
        GameUtil.NavSystem.ResetNavigation();
        // Wait a frame so navigation scene load finishes (parallax and boat have already called Awake())
        yield return null;

        // If travel was already under way, the path length is recomputed first. Otherwise only the
        // scenes around the current position are loaded.
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING))
        {
            yield return StartTravel();
        }
        // 2D boat only exists in conversation scene, so we need to delay the loading of boat movement after setup is complete
        else
        {
            yield return null;
            yield return LoadTravel();
        }
        // Set after either branch has finished loading, which releases the level transition.
        _isDone = true; 

    }

    /// <summary>
    /// NavigationStarted handler: starts travel as a coroutine on this component.
    /// </summary>
    private void StartTravelStarter()
    {
        StartCoroutine(StartTravel());
    }

    public IEnumerator StartTravel()
    {
        // After a fast travel, the boat keeps its current progress and length. Otherwise progress
        // restarts and the length scales with the path, for example a path length of 20 at 5 per
        // unit gives 100.
        if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DID_FAST_TRAVEL))
        {
            GameUtil.RemoveTempFlag(GameFlag.TEMP_STARTED_LEAVING_FAST_TRAVEL_POINT);
            _moveBoat.progress = 0.0f;
            _moveBoat._movementLength = GameUtil.NavSystem._navMap.TotalPathLength * GameUtil.NavSystem._travelDistancePerUnit;
        }

        yield return LoadTravel();
    }

    private IEnumerator LoadTravel()
    {
        // Each entry is (requesting node object, scene name). Entries removed from this list are
        // the ones already loaded; whatever remains is loaded additively at the end.
        List<(MonoBehaviour, string)> scenesToLoad = new List<(MonoBehaviour, string)>();
        // The list is copied, so removing used nodes does not alter the navigation system's list.
        _nodesToLoad = new List<NavTravelNode>(GameUtil.NavSystem.navTravelNodes);
        for (int i = 0; i < _nodesToLoad.Count; i++)
        {
            NavTravelNode destination = _nodesToLoad[i];
            if (destination.type == NavTravelNodeType.DESTINATION)
            {
                if (destination.destination._pModuleSceneClose != null && destination.destination._pModuleSceneClose.ScenePath != "")
                {
                    scenesToLoad.Add((destination.nodeObject, destination.destination._pModuleSceneClose.Name));
                }
            }
            else if (destination.type == NavTravelNodeType.DESTINATION_FAR)
            {
                if (destination.destination._pModuleSceneFar != null && destination.destination._pModuleSceneFar.ScenePath != "")
                {
                    scenesToLoad.Add((destination.nodeObject, destination.destination._pModuleSceneFar.Name));
                }
            }
            else if (destination.type == NavTravelNodeType.NAVIGATION_OBJECT)
            {
                // A null owner never matches an already loaded scene and is never kept. The old
                // copy is unloaded and the scene is loaded fresh, which happens once per sleep
                // because the flag is cleared below.
                if(destination.navObject._forceReloadSceneAfterSleep && GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DID_SLEEP_IN_CABIN))
                {
                    scenesToLoad.Add((null, destination.navObject._navObjectScene.Name));
                }
                else
                {
                    scenesToLoad.Add((destination.nodeObject, destination.navObject._navObjectScene.Name));
                }
            }
            else if (destination.type == NavTravelNodeType.NAVIGATION_ZONE)
            {
                scenesToLoad.Add((destination.nodeObject, destination.navZone._zoneScene));
            }
        }

        GameFlagManager.GetInstance().RemoveFlag(GameFlag.TEMP_DID_SLEEP_IN_CABIN);
        HashSet<MonoBehaviour> entriesToBeRemoved = new HashSet<MonoBehaviour>();
        (MonoBehaviour, string) usedFastTravelSceneLoaded = (null, string.Empty);
        MonoBehaviour _nodeToUseToLoadParallax = null;
        (MonoBehaviour, Scene) _loadedFastTravelScene = (null, default);
        // After a fast travel, only one loaded fast-travel scene survives: the one whose owner is
        // nearest to where the boat stood before travelling. With equal distances, the later entry
        // wins because the test uses <=.
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DID_FAST_TRAVEL))
        {
            float nearestDistance = float.PositiveInfinity;
            foreach ((MonoBehaviour, Scene) loadedScene in _loadedScenes)
            {
                var currentScene = loadedScene.Item2;
                if (currentScene.name.Equals("Event_FastTravel"))
                {
                    var distanceInternal = Vector3.Distance(loadedScene.Item1.transform.position, GameUtil.NavSystem.BoatPositionBeforeTravel);
                    if (distanceInternal <= nearestDistance)
                    {
                        _nodeToUseToLoadParallax = loadedScene.Item1;
                        nearestDistance = distanceInternal;
                    }
                }
            }
        }
        foreach ((MonoBehaviour, Scene) loadedScene in _loadedScenes)
        {
            // Old modules of this scene are removed here, because PrepareSceneLoaded adds fresh
            // ones for any scene that is kept. Null or destroyed modules are purged too. While
            // leaving a fast-travel point, the modules stay as they are.
            if (!GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STARTED_LEAVING_FAST_TRAVEL_POINT))
            {
                GameUtil.ParallaxManager._parallaxModules.RemoveAll(p => p == null || p.parallaxObject == null || p.parallaxObject.gameObject == null || p.parallaxObject.gameObject.scene == loadedScene.Item2);

            }
            (MonoBehaviour, string) sceneToKeepLoaded = (null, "");

            if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DID_FAST_TRAVEL))
            {
                // In fast-travel mode, a fast-travel request matches by scene name alone, whatever
                // its owner. Other requests also need the same owner.
                sceneToKeepLoaded = scenesToLoad.Find(p => (p.Item2.Equals("Event_FastTravel") || p.Item1 == loadedScene.Item1) && p.Item2 == loadedScene.Item2.name);
                // Remembers which request the kept fast-travel scene answers, so the scene can be
                // listed under that request's owner afterwards.
                if (sceneToKeepLoaded.Item1 != null && sceneToKeepLoaded.Item2.Equals("Event_FastTravel"))
                {
                    usedFastTravelSceneLoaded = sceneToKeepLoaded;
                }
                // Only the nearest fast-travel scene chosen above is kept. If none was found, the
                // selected owner is null and every loaded scene is unloaded.
                if (loadedScene.Item1 != _nodeToUseToLoadParallax) {
                    sceneToKeepLoaded = (null, "");
                }
            }
            else 
            {
                sceneToKeepLoaded = scenesToLoad.Find(p => p.Item1 == loadedScene.Item1 && p.Item2 == loadedScene.Item2.name);
            }

            if (sceneToKeepLoaded.Item1 != null)
            {
                if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DID_FAST_TRAVEL)) {
                    // In fast-travel mode, parallax setup is deferred until every other scene has
                    // been unloaded.
                    _loadedFastTravelScene = loadedScene;
                }
                else
                {
                    //Load parallax
                    PrepareSceneLoaded(loadedScene.Item2);
                }
                // A kept scene is dropped from the load list so it is not loaded a second time.
                scenesToLoad.Remove(sceneToKeepLoaded);
            }
            else
            {
                // The scene handle may no longer be valid, so the unload is skipped in that case;
                // the bookkeeping entry is still dropped.
                if (loadedScene.Item2.IsValid())
                {
                    yield return SceneManager.UnloadSceneAsync(loadedScene.Item2);
                }

                entriesToBeRemoved.Add(loadedScene.Item1);
            }
        }
        // Removal from _loadedScenes is deferred to here, because changing a List during its
        // foreach would throw InvalidOperationException.
        RemoveEntries(entriesToBeRemoved);

        entriesToBeRemoved.Clear();

        // The kept fast-travel scene gets its parallax here. Its old entry is then swapped for one
        // keyed by the owner of the request it matched, unless that owner already has an entry.
        if (_loadedFastTravelScene.Item1 != null)
        {
            PrepareSceneLoaded(_loadedFastTravelScene.Item2);
            if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DID_FAST_TRAVEL))
            {
                entriesToBeRemoved.Add(_loadedFastTravelScene.Item1);
                if (usedFastTravelSceneLoaded.Item1 != null)
                {
                    if (!_loadedScenes.Any(p => p.Item1 == usedFastTravelSceneLoaded.Item1))
                    {
                        _loadedScenes.Add((usedFastTravelSceneLoaded.Item1, _loadedFastTravelScene.Item2));
                    }
                }
            }
        }
        RemoveEntries(entriesToBeRemoved);

        // AddParallaxObject reads positions from the current boat, so loading waits until a boat
        // exists.
        yield return new WaitUntil(() => GameUtil.BoatManager.CurrentBoat != null);
        // The handler stays subscribed only while these loads run. Scenes loaded by anything else
        // in that time are ignored when no node matches them.
        SceneManager.sceneLoaded += SceneLoaded;
        List<AsyncOperation> operations = new List<AsyncOperation>();
        // All loads start together and are awaited one by one, so the total wait lasts about as
        // long as the slowest load.
        for (int i = 0; i < scenesToLoad.Count; i++)
        {
            operations.Add(SceneManager.LoadSceneAsync(scenesToLoad[i].Item2, LoadSceneMode.Additive));
        }

        for (int i = 0; i < operations.Count; i++)
        {
            while (!(operations[i].isDone))
            {
                yield return null;
            }
        }

        SceneManager.sceneLoaded -= SceneLoaded;
        // The boat is released only after every requested scene has loaded and been placed.
        _moveBoat._stopBoat = false;
        tk2dSprite.CleanTextureStreamingRequests();
    }

    private void RemoveEntries(HashSet<MonoBehaviour> entriesToBeRemoved)
    {
        foreach (MonoBehaviour entry in entriesToBeRemoved)
        {
            // Only the first entry with this owner is removed. A missing owner means the
            // bookkeeping is out of step, which is logged.
            int index = _loadedScenes.FindIndex(delegate ((MonoBehaviour, Scene) p) { return p.Item1 == entry; });
            if (index >= 0)
            {
                _loadedScenes.RemoveAt(index);
            }
            else
            {
                UnityEngine.Debug.LogError("Something went wrong in unloading scenes");
            }
        }
    }

    /// <summary>
    /// Binds a loaded scene to a pending node whose scene name matches. It adds parallax modules
    /// for the scene's root objects at the node's progress, fires the node's load event, and
    /// removes the node from _nodesToLoad. Returns the node, or null if none matched, in which case
    /// nothing is added.
    /// </summary>
    private NavTravelNode PrepareSceneLoaded(Scene scene)
    {
        var destinationIndexes = _nodesToLoad.FindAll(p =>
        {
            if ( p.type == NavTravelNodeType.DESTINATION && p.destination._pModuleSceneClose != null && p.destination._pModuleSceneClose.Name == scene.name)
                return true;
            if (p.type == NavTravelNodeType.DESTINATION_FAR && p.destination._pModuleSceneFar != null && p.destination._pModuleSceneFar.Name == scene.name)
                return true;
            if (p.type == NavTravelNodeType.NAVIGATION_OBJECT && p.navObject._navObjectScene.Name == scene.name)
                return true;
            if (p.type == NavTravelNodeType.NAVIGATION_ZONE && p.navZone._zoneScene.Name == scene.name)
                return true;
            return false;
        }
        );
        NavTravelNode indexToUse = null;
        if (destinationIndexes.Count > 0)
        {
            // Several navigation objects can share the fast-travel scene, so the one nearest the
            // boat icon on the map is chosen. Any other scene takes the first match.
            if (scene.name == "Event_FastTravel")
            {
                float nearestDistance = Mathf.Infinity;
                foreach (NavTravelNode node in destinationIndexes)
                {
                    if (node.type == NavTravelNodeType.NAVIGATION_OBJECT && node.navObject._navObjectScene.Name == scene.name)
                    {
                        float distanceToBoat = Vector3.Distance(node.navObject.transform.position, GameUtil.NavSystem._navMap._boatIcon.transform.position);
                        if (distanceToBoat <= nearestDistance)
                        {
                            indexToUse = node;
                            nearestDistance = distanceToBoat;
                        }
                    }
                }
            }
            else
            {
                indexToUse = destinationIndexes[0];
            }
        }
        if(indexToUse != null)
        {
            foreach (GameObject rootGameObject in scene.GetRootGameObjects())
            {
                var parallaxObject = rootGameObject.GetComponent<ParallaxObject>();
                if (parallaxObject)
                {
                    if (indexToUse.type == NavTravelNodeType.DESTINATION || indexToUse.type == NavTravelNodeType.DESTINATION_FAR)
                    {
                        AddParallaxObject(parallaxObject, indexToUse.progress, indexToUse.destination._centerOn);
                        // An undiscovered close destination, or an unknown far one, gets a single
                        // blocker child. The blocker is given the visibility level that the node's
                        // type requires.
                        if (((indexToUse.type == NavTravelNodeType.DESTINATION && !indexToUse.destination.HasVisibility(NavVisibility.DISCOVERED)) ||
                            (indexToUse.type == NavTravelNodeType.DESTINATION_FAR && !indexToUse.destination.HasVisibility(NavVisibility.KNOWN)))
                             && parallaxObject.GetComponent<NavDiscoveryBoatBlocker>() == null) // If its not there, yet, add the component
                        {
                            GameUtil.CreateGameObject<NavDiscoveryBoatBlocker>(parallaxObject.transform, "DiscoverBoatBlocker")
                                .Initialize(indexToUse.destination, indexToUse.type == NavTravelNodeType.DESTINATION ? NavVisibility.DISCOVERED : NavVisibility.KNOWN, parallaxObject);

                        }
                    }
                    else if (indexToUse.type == NavTravelNodeType.NAVIGATION_OBJECT && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STARTED_LEAVING_FAST_TRAVEL_POINT))
                    {
                        // While leaving a fast-travel point, LoadTravel leaves existing modules in
                        // place, so no new module is added for navigation objects.
                        AddParallaxObject(parallaxObject, indexToUse.progress, indexToUse.navObject._centerOn, indexToUse.navObject._offsetInUnit);
                    }
                }
                else
                {
                    ParallaxZone parallaxZone = rootGameObject.GetComponent<ParallaxZone>();

                    if (parallaxZone)
                    {
                        float start = indexToUse.progress;
                        float end = indexToUse.end;
                        // Midpoint of the node's raw range, for example start 0.2 and end 0.6 give
                        // 0.4.
                        float middle = (start + end) / 2f;

                        // A negative start means the zone begins before the path does. The entry
                        // object is then placed at progress 0, 250 units behind the boat's back.
                        if (indexToUse.progress >= 0f)
                        {
                            start = AddParallaxObject(parallaxZone._inParallaxObject, indexToUse.progress, parallaxZone._inCenterOn);
                        }
                        else
                        {
                            start = AddParallaxObject(parallaxZone._inParallaxObject, 0f, BoatPositionType.BACK, -250f);
                        }

                        if (indexToUse.end >= 0f)
                        {
                            end = AddParallaxObject(parallaxZone._outParallaxObject, indexToUse.end, parallaxZone._outCenterOn);
                        }
                        else
                        {
                            // A negative end places the exit object at progress 1, 250 units past
                            // the boat's front.
                            end = AddParallaxObject(parallaxZone._outParallaxObject, 1f, BoatPositionType.FRONT, 250f);
                        }

                        if (indexToUse.progress >= 0f)
                        {
                            middle = AddParallaxObject(parallaxZone._midParallaxObject, middle, parallaxZone._midCenterOn);
                        }
                        else
                        {
                            middle = AddParallaxObject(parallaxZone._midParallaxObject, 0.5f, BoatPositionType.MIDDLE);
                        }

                        // The zone receives the adjusted start and end returned by
                        // AddParallaxObject, not the node's raw values.
                        parallaxZone.Initialize(start, end);
                    }
                }
            }
            if(indexToUse.navObject != null)
            {
                GameUtil.EventManager.FireEvent(indexToUse.navObject._eventWhenSceneLoaded);
            }
            // The node is removed so that a second copy of the same scene binds to the next
            // matching node.
            _nodesToLoad.Remove(indexToUse);
        }
        
        return indexToUse;
    }
    
    /// <summary>
    /// sceneLoaded handler used during LoadTravel: it records a loaded scene under its node's
    /// object only when PrepareSceneLoaded matched a node.
    /// </summary>
    private void SceneLoaded(Scene scene, LoadSceneMode mode)
    {
        NavTravelNode indexToUse = PrepareSceneLoaded(scene);

        if (indexToUse == null)
        {
            return;
        }

        _loadedScenes.Add((indexToUse.nodeObject, scene));
    }
    private float AddParallaxObject(ParallaxObject parallaxObject, float progress, BoatPositionType boatPositionType, float offsetInUnits = 0f)
    {
        // Converts the x position of the chosen boat point (back, middle or front) into progress
        // units, so it can be added to path progress.
        var positionOfBoatAsProgress = GameUtil.BoatMovementManager.TransformUnitsIntoProgress(GameUtil.BoatManager.CurrentBoat.GetBoatPosition(boatPositionType).x);
        var offsetInProgress = offsetInUnits != 0 ? GameUtil.BoatMovementManager.TransformUnitsIntoProgress(offsetInUnits) : 0;
        // For example, progress 0.3, boat point 0.05 and no offset give start 0.35 and origin 0.3.
        var startPosition = progress + positionOfBoatAsProgress + offsetInProgress;
        var originPosition = progress + offsetInProgress;
        // A null object adds no module, but the start position is still returned, so zone bounds
        // stay usable.
        if (parallaxObject != null)
        {
            var parallaxModule = new ParallaxManager.ParallaxModule(parallaxObject, startPosition, originPosition);
            GameUtil.ParallaxManager._parallaxModules.Add(parallaxModule);
            // Updated immediately so the object is positioned before the next parallax pass.
            GameUtil.ParallaxManager.UpdateSingleParallaxModule(parallaxModule);
        }

        return startPosition;
    }

    /// <summary>
    /// Polled by the level transitioner to know when this loader has finished.
    /// </summary>
    bool IAdditionalLoader.IsAdditionalLoadingDone() => _isDone;
}
