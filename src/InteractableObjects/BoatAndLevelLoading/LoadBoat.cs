/*
 * Assembles the boat by additively loading the saved structure scenes plus the hull scene for the
 * current boat type, then positions, assigns IDs to and refreshes every BoatStructure it then
 * finds. LevelTransitioner treats the component as an additional loader and waits on
 * IsAdditionalLoadingDone, which turns true only at the end of LoadBoatAsync. While a sceneLoaded
 * hook is active, BoatSceneLoaded queues root objects of boat and building scenes in
 * _objectsToChangeParentOf, and MoveBoatToNewPosition later reparents them under _makeBoatChildOf.
 * Upgrade and building events repeat that queue-then-reparent cycle after the first load,
 * replacing objects from scenes whose names start with "Boat".
 */
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

public class LoadBoat : MonoBehaviour, IAdditionalLoader
{
    /// <summary>
    /// When true, LoadBoatAsync queues no spirit loads after the boat itself is built.
    /// </summary>
    public bool _onlyLoadStructures;
    /// <summary>
    /// Used only when BoatManager reports BoatType.UNDEFINED, to pick the hull scene.
    /// </summary>
    public BoatType _initialBoatType = BoatType.STARTUP;
    /// <summary>
    /// Optional parent for loaded boat objects; when unset, no upgrade or building events are
    /// subscribed and nothing is reparented.
    /// </summary>
    public Transform _makeBoatChildOf;
    public InitialBoatScene[] _initialBoatScenes;
    [Serializable]
    public class InitialBoatScene
    {
        public Vector2 position;
        public SceneField scene;
        /// <summary>
        /// Evaluated on each load; a false result keeps the scene out of both the count check and
        /// the added list.
        /// </summary>
        public EventCondition condition;
    }

    // Private Variables
    private List<string> _levelsToLoad = new List<string>();
    private List<GameObject> _spawnedBoatObjects = new List<GameObject>();
    private bool _isDone;
    /// <summary>
    /// Filled by BoatSceneLoaded and emptied by MoveBoatToNewPosition after reparenting.
    /// </summary>
    private List<GameObject> _objectsToChangeParentOf = new List<GameObject>();
    private bool _alwaysLoadAllStartupScene;

    private void Awake()
    {
        // Registered in Awake, so the transitioner can wait on this loader before Start begins the
        // load.
        LevelTransitioner.GetInstance().AddAdditionalLoader(this);
    }

    private void Start()
    {
        StartCoroutine(LoadBoatAsync());
        LevelTransitioner.GetInstance().LevelReady += OnFirstLevelReady;

        if (_makeBoatChildOf)
        {
            GameUtil.EventManager.SubscribeToEvent(GameEventType.BOAT_UPGRADE_STARTED, OnBoatChangingStart);
            GameUtil.EventManager.SubscribeToEvent(GameEventType.BOAT_UPGRADE_ENDED, OnBoatChangingEnd);
            GameUtil.EventManager.SubscribeToEvent(GameEventType.BUILDING_PLACED, OnBoatBuildingPlaced);
        }
    }

    private void OnDestroy()
    {
        GameUtil.BoatManager.IsBoatInitialized = false;
        LevelTransitioner.GetInstance().LevelReady -= OnFirstLevelReady;

        if (_makeBoatChildOf)
        {
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BOAT_UPGRADE_STARTED, OnBoatChangingStart);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BOAT_UPGRADE_ENDED, OnBoatChangingEnd);
            GameUtil.EventManager.UnsubscribeToEvent(GameEventType.BUILDING_PLACED, OnBoatBuildingPlaced);
        }
    }

    private void OnFirstLevelReady()
    {
        _alwaysLoadAllStartupScene = false;
        LevelTransitioner.GetInstance().LevelReady -= OnFirstLevelReady;
    }

    private IEnumerator LoadBoatAsync()
    {
        GameUtil.BoatManager.IsBoatInitialized = false;

        yield return new WaitForEndOfFrame();
        _isDone = false;

        _levelsToLoad.Clear();
        // BoatScenes maps a key (later used as a sub-ID) to a scene name, so Values can repeat a
        // name once per copy of a structure.
        _levelsToLoad.AddRange(GameUtil.BoatManager.BoatScenes.Values);
        _objectsToChangeParentOf.Clear();
        List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        // Gather all IDs so they can be preserved when boat structures are loaded
        Dictionary<string, List<string>> IDLookup = new Dictionary<string, List<string>>();
        // Groups keys by scene name in dictionary enumeration order; e.g. {k1:"S", k2:"S"} gives S
        // → [k1, k2], so the first S structure found later gets k1 and the second gets k2.
        foreach (KeyValuePair<string, string> item in GameUtil.BoatManager.BoatScenes)
        {
            if (IDLookup.ContainsKey(item.Value))
            {
                if (IDLookup[item.Value] == null)
                {
                    IDLookup[item.Value] = new List<string>();
                }
            }
            else
            {
                IDLookup[item.Value] = new List<string>();
            }
            IDLookup[item.Value].Add(item.Key);
        }

        // Counts saved scenes that are not initial scenes with a true condition. E.g. saved [A],
        // with initial A and B both true, gives loadCount 0, so B is appended below; an empty save
        // also gives 0.
        int loadCount = _levelsToLoad.Count;
        for (int i = 0; i < _levelsToLoad.Count; i++)
        {
            for (int j = 0; j < _initialBoatScenes.Length; j++)
            {
                if (_levelsToLoad[i] == _initialBoatScenes[j].scene.Name && _initialBoatScenes[j].condition.Evaluate())
                {
                    loadCount--;
                    break;
                }
            }
        }
        if (loadCount == 0 || _alwaysLoadAllStartupScene)
        {
            for (int i = 0; i < _initialBoatScenes.Length; i++)
            {
                if (_initialBoatScenes[i].condition.Evaluate() && !_levelsToLoad.Contains(_initialBoatScenes[i].scene.Name))
                {
                    _levelsToLoad.Add(_initialBoatScenes[i].scene.Name);
                }
            }
        }

        BoatType boatUpgrade = GameUtil.BoatManager.CurrentBoatType == BoatType.UNDEFINED ? _initialBoatType : GameUtil.BoatManager.CurrentBoatType;
        BoatData boat = GameUtil.DataManager.GetBoatData(boatUpgrade);
        if (boat)
        {
            _levelsToLoad.Add(boat.scene.Name);
        }
        // Working copy that tracks how many copies of each name are still pending; one occurrence
        // is removed each time a name is handled.
        List<string> loadedScenes = new List<string>(_levelsToLoad);
        SceneManager.sceneLoaded += BoatSceneLoaded;

        for (int i = 0; i < _levelsToLoad.Count; i++)
        {
            // A scene is loaded again when it is not loaded yet or when more than one occurrence
            // is still pending. E.g. list [A, A] with A already loaded: at i=0 the count is 2, so
            // A loads and one A is removed; at i=1 the count is 1, so it is skipped, leaving two
            // copies of A.
            bool hasSingleScene = loadedScenes.FindAll(s => s == _levelsToLoad[i]).Count == 1;
            if (!GameUtil.IsSceneLoaded(_levelsToLoad[i]) || !hasSingleScene)
            {
                if (Application.CanStreamedLevelBeLoaded(_levelsToLoad[i]))
                {
                    asyncLoads.Add(SceneManager.LoadSceneAsync(_levelsToLoad[i], LoadSceneMode.Additive));
                }
                else
                {
                    Debug.LogError("LoadBoatAsync function is trying to load this invalid scene (maybe it was renamed?): " + _levelsToLoad[i]);
                }

                // Removed even when the name could not be loaded, so later duplicates are counted
                // against what is left.
                loadedScenes.Remove(_levelsToLoad[i]);
            }
        }
        while (asyncLoads.Any(p => !p.isDone))
        {
            yield return null;
        }
        asyncLoads.Clear();
        SceneManager.sceneLoaded -= BoatSceneLoaded;
        yield return null;

        // Have to find all boat structures since there's no single boat class. 
        BoatStructure[] boatStructures = FindObjectsOfType<BoatStructure>();
        List<InitialBoatScene> initialBoatScenes = new List<InitialBoatScene>(_initialBoatScenes);

        foreach (BoatStructure structure in boatStructures)
        {
            if (initialBoatScenes.Count == 0) break;
            // Each initial entry moves at most one structure, the first one found from that scene,
            // because the entry is removed afterwards.
            InitialBoatScene positionInfo = initialBoatScenes.Find(initScene => initScene.scene.Name == structure.originalScene);
            if (positionInfo != null)
            {
                structure.MoveStructure(positionInfo.position);
                initialBoatScenes.Remove(positionInfo);
            }
        }


        // get components
        foreach (var item in boatStructures)
        {
            string originalScene = item.originalScene;
            // Preserve an ID for each structures scene if it existed when the boat was initially put together.
            if (IDLookup.ContainsKey(originalScene) && IDLookup[originalScene] != null && IDLookup[originalScene].Count > 0)
            {
                // The key is popped, so the next structure from the same scene gets the following
                // key; structures beyond the saved count get no saved key.
                item.IDComponent.SetSubID(IDLookup[originalScene][0]);
                IDLookup[originalScene].RemoveAt(0);
            }
            item.CheckDependenciesThenLoad();
        }

        // Refresh runs in a second pass, after every structure has its ID and has checked
        // dependencies.
        foreach (BoatStructure item in boatStructures)
        {
            item.Refresh();
        }
        ActionDelegateOverride.SafeInvoke(GameUtil.BoatManager.BoatInitialized);
        GameUtil.BoatManager.IsBoatInitialized = true;

        yield return null;
        // Move things around on the boat. This is used for telescope and scratching post where the boat controls.
        if (_makeBoatChildOf != null)
        {
            MoveBoatToNewPosition(true);
        }
        GameUtil.PathfinderManager.UpdatePathfinding();
        if (GameUtil.PassthroughMerger != null)
        {
            GameUtil.PassthroughMerger.RemergePassthroughs();
        }
        if (!_onlyLoadStructures)
        {
            List<SpiritType> spiritsOnBoard = SpiritsStateManager.GetInstance().GetSpiritsWithFlagState(StatusFlag.ON_BOARD);
            foreach (SpiritType spiritType in spiritsOnBoard)
            {
                if (!SpiritsStateManager.GetInstance().HasFlag(spiritType, StatusFlag.RELEASED))
                {
                    GameUtil.SpiritLoader.AddSpiritLoadRequest(spiritType);
                }
            }
        }

        // No sheep load is requested when there is no current level or it is the level named
        // Dest_X_Shipyard.
        if (LevelTransitioner.GetInstance().CurrentLevel != null && !LevelTransitioner.GetInstance().CurrentLevel.IsLevel("Dest_X_Shipyard"))
        {
            GameUtil.SheepManager.AddLoadSheepRequest();
        }
        while (asyncLoads.Any(p => !p.isDone))
        {
            yield return null;
        }
        asyncLoads.Clear();
        GameUtil.BoatManager.FindAllLadderCollidersOnBoat();
        yield return null;

        // Set last, so the loader reports done only after ladder colliders are gathered; spirit
        // and sheep loads have only been requested by then.
        _isDone = true;

    }

    /// <summary>
    /// Returns true if boat is loaded.
    /// </summary>
    public bool IsAdditionalLoadingDone()
    {
        return _isDone;
    }

    // We want to store the game objects that we want to rearrange to be children of one another.
    private void BoatSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (_makeBoatChildOf != null) // For now there's only the need for this for the telescope and scratchingpost.
        {
            if (scene.path.Contains("Boat") || scene.path.Contains("Building"))
            {
                foreach (var item in scene.GetRootGameObjects())
                {
                    _objectsToChangeParentOf.Add(item);
                }
            }
        }
    }

    private void MoveBoatToNewPosition(bool isInitialization)
    {
        foreach (var item in _objectsToChangeParentOf)
        {
            if (item == null) continue;
            // Captured before reparenting, because moving an object under a parent in another
            // scene also moves it into that scene.
            Scene currentScene = item.scene;

            // Don't destroy the game objects upon scene change, since they can be reused
            if (isInitialization)
            {
                // Local position, scale and rotation are restored after reparenting, so the object
                // takes the same pose relative to the new parent that it had relative to its old
                // one.
                Vector3 tempPosition = item.transform.localPosition;
                Vector3 tempScale = item.transform.localScale;
                Quaternion tempRotation = item.transform.localRotation;
                item.transform.parent = _makeBoatChildOf.transform;
                item.transform.localPosition = tempPosition;
                item.transform.localScale = tempScale;
                item.transform.localRotation = tempRotation;
            }
            else
            {
                item.transform.parent = _makeBoatChildOf.transform;
            }

            if (currentScene.name.StartsWith("Boat"))
            {
                // Objects from "Boat" scenes are tracked so OnBoatChangingEnd can destroy them at
                // the next upgrade.
                _spawnedBoatObjects.Add(item);
            }
        }

        foreach (GameObject item in _objectsToChangeParentOf)
        {
            if (item == null) continue;
            BoatStructure component = item.GetComponent<BoatStructure>();
            if (component)
            {
                component.Refresh();
            }
        }

        _objectsToChangeParentOf.Clear();
    }

    private void OnBoatChangingStart(GameEventType gameEventType, IGameEventParams eventParams)
    {
        SceneManager.sceneLoaded += BoatSceneLoaded;

    }

    private void OnBoatChangingEnd(GameEventType gameEventType, IGameEventParams eventParams)
    {
        if (gameEventType == GameEventType.BOAT_UPGRADE_ENDED)
        {
            // Destroy game objects that aren't being reused
            foreach (GameObject item in _spawnedBoatObjects)
            {
                if (item != null)
                {
                    Destroy(item);
                }
            }
            _spawnedBoatObjects.Clear();
        }
        MoveBoatToNewPosition(true);
        SceneManager.sceneLoaded -= BoatSceneLoaded;
    }

    private void OnBoatBuildingPlaced(GameEventType gameEventType, IGameEventParams eventParams)
    {
        BuildingPlacedEventParams buildingPlacedEventParams = eventParams as BuildingPlacedEventParams;
        if (_makeBoatChildOf != null)
        {
            // A root already under the parent is not queued again; otherwise its scene's roots are
            // queued through BoatSceneLoaded, which still filters by scene path.
            if (!buildingPlacedEventParams.root.transform.IsChildOf(_makeBoatChildOf))
            {
                BoatSceneLoaded(buildingPlacedEventParams.root.scene, LoadSceneMode.Additive);
            }
        }
        // Passing false keeps the world pose of the newly placed building.
        MoveBoatToNewPosition(false);
    }
}
