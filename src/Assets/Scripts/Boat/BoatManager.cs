/*
 * Tracks which building scenes are placed on the boat, keyed by each component's sub ID, and
 * derives from them which spirits occupy which building. Components register through
 * AddBoatComponent and RemoveBoatComponent. These update BoatScenes, rebuild the occupation map
 * and raise BuildingAdded and BoatChanged. Queries such as HasSlotAvailable and GetCurrentBuilding
 * rebuild the map before reading it, so they see the current spirits. Save and Load pass the
 * manager to the current save game and then rebuild occupation. Boat upgrades step through
 * _upgradeOrder by UpgradeIndex and load the next boat scene additively, while blueprint upgrades
 * step through blueprintUpgrades by blueprintUpgradeIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.SceneManagement;

public class BoatManager : BaseSystem
{
    public int blueprintUpgradeIndex { get; set; }

    /// <summary>
    /// Returns the entry UpgradeBlueprints will apply next, or null once the index has reached the
    /// end, e.g. index 3 with three entries.
    /// </summary>
    public BlueprintUpgradeData GetNextBlueprintUpgrade()
    {
        int currentBlueprintUpgrade = blueprintUpgradeIndex;
        if (currentBlueprintUpgrade >= blueprintUpgrades.Count)
        {
            return null;
        }
        return blueprintUpgrades[currentBlueprintUpgrade];
    }

    public List<BlueprintUpgradeData> blueprintUpgrades = new List<BlueprintUpgradeData>();
    public List<BoatData> _upgradeOrder = new List<BoatData>();
    public List<BoatBlockerUpgradeData> _boatBlockerUpgrades = new List<BoatBlockerUpgradeData>();

    public BoatType CurrentBoatType { get; set; }
    public Dictionary<string, string> BoatScenes { get; set; }
    public Dictionary<string, string> BoatScenesBuiltAtLeastOnce { get; set; }
    public int UpgradeIndex { get; set; }

    /// <summary>
    /// Setting the boat through this property also copies its _type into CurrentBoatType, keeping
    /// the two in step.
    /// </summary>
    public Boat CurrentBoat
    {
        get { return _currentBoat; }
        set 
        {
            _currentBoat = value;
            CurrentBoatType = _currentBoat._type;
        }
    }

    public List<Collider2D> LaddersOnBoat
    {
        get { return _laddersOnBoat; }
    }

    // This event fires when initialization of boat is done. No external call need to be made to it
    public ActionDelegate<Action> BoatInitialized = new ActionDelegate<Action>();
    
    // This event fires when boat changes (due to building added, removed, etc)
    // Any other watcher than the internal caller will have to fire that event too
    public ActionDelegate<Action> BoatChanged = new ActionDelegate<Action>();
    /// <summary>
    /// Raised with the component's original scene and true when a building is added, or false when
    /// it is removed.
    /// </summary>
    public ActionDelegate<Action<string, bool>> BuildingAdded = new ActionDelegate<Action<string, bool>>();

    // This event fires after boat is upgraded
    public ActionDelegate<Action> BoatUpgraded = new ActionDelegate<Action>();

    public bool IsBoatInitialized
    {
        get { return _isBoatInitialized; }
        set { _isBoatInitialized = value; }
    }

    /// <summary>
    /// Maps each placed building's data to the spirits assigned to it. UpdateBuildingsOccupation
    /// rebuilds it from scratch from BoatScenes and the current spirits.
    /// </summary>
    private Dictionary<BoatBuildingData, System.Collections.Generic.List<SpiritType>> _buildingOccupation = new Dictionary<BoatBuildingData, System.Collections.Generic.List<SpiritType>>();

    /// <summary>
    /// Components that have announced themselves. GetBoatComponents further filters these by
    /// whether their sub ID is registered in BoatScenes.
    /// </summary>
    private HashSet<BoatComponent> _activeComponents = new HashSet<BoatComponent>();

    private List<Collider2D> _laddersOnBoat = new List<Collider2D>();

    public Boat _currentBoat;
    bool _isBoatInitialized;

    public override void Awake()
    {
        base.Awake();

        // Publishes this instance so other code can reach it as GameUtil.BoatManager.
        GameUtil.BoatManager = this;
    }

    public override void Save()
    {
        base.Save();

        SaveManager.GetInstance().CurrentSaveGame.SaveBoatManager(this);
        // Rebuilds occupation after saving so the map matches the current spirits and buildings.
        UpdateBuildingsOccupation();
    }

    public override void Load()
    {
        base.Load();

        // Clearing first drops assignments from the previous state. The map is rebuilt once the
        // loaded BoatScenes are in place.
        _buildingOccupation.Clear();
        SaveManager.GetInstance().CurrentSaveGame.LoadBoatManager(this);
        UpdateBuildingsOccupation();
    }

    public void AddActiveComponent(BoatComponent component)
    {
        // HashSet ignores duplicates, so re-adding an active component has no effect.
        if (!_activeComponents.Contains(component))
        {
            _activeComponents.Add(component);
        }
    }

    public void RemoveActiveComponent(BoatComponent component)
    {
        _activeComponents.Remove(component);
    }

    public void AddBoatComponent(BoatComponent component)
    {
        if (component == null)
        {
            return;
        }

        // BoatScenes is keyed by sub ID, so a second registration with the same sub ID changes
        // nothing and raises no events.
        if (!BoatScenes.ContainsKey(component.IDComponent.GetSubID()))
        {
            BoatScenes.Add(component.IDComponent.GetSubID(), component.originalScene);
            UpdateBuildingsOccupation();

            // Occupation is rebuilt before the events fire, and BuildingAdded goes out before
            // BoatChanged, so listeners of either see the new building counted.
            ActionDelegateOverride.Invoke(BuildingAdded, component.originalScene, true);
            ActionDelegateOverride.Invoke(BoatChanged);
        }

        // RemoveBoatComponent only removes from BoatScenes, so this record stays and
        // HasBuildingBeenBuiltBefore keeps returning true after removal.
        if (!BoatScenesBuiltAtLeastOnce.ContainsKey(component.IDComponent.GetSubID()))
        {
            BoatScenesBuiltAtLeastOnce.Add(component.IDComponent.GetSubID(), component.originalScene);
        }
    }

    public void RemoveBoatComponent(BoatComponent component)
    {
        // If erasing the dictionnary key actually did something
        if (BoatScenes.Remove(component.IDComponent.GetSubID()))
        {
            UpdateBuildingsOccupation();

            // Same order as when adding, with false marking a removal.
            ActionDelegateOverride.Invoke(BuildingAdded, component.originalScene, false);
            ActionDelegateOverride.Invoke(BoatChanged);
        }
    }

    public BoatBuildingData GetCurrentBuilding(SpiritType spirit)
    {
        // Rebuilds occupation first so the answer reflects the current spirit list. Returns the
        // first building whose list holds the spirit, or null if the spirit fit nowhere.
        UpdateBuildingsOccupation();

        foreach (var building in _buildingOccupation)
        {
            if (building.Value.Contains(spirit))
            {
                return building.Key;
            }
        }

        return null;
    }

    public List<T> GetBoatComponents<T>() where T : BoatComponent
    {
        var toReturn = new List<T>();
        foreach (var component in _activeComponents)
        {
            // Only components of type T whose sub ID is still registered in BoatScenes are
            // returned, so an active component that was removed from the boat is skipped.
            if (component is T && BoatScenes.ContainsKey(component.IDComponent.GetSubID()))
            {
                toReturn.Add(component as T);
            }
        }

        return toReturn;
    }

    public Dictionary<string, List<SpiritType>> GetBuildingsOccupation()
    {
        var occupationToReturn = new Dictionary<string, List<SpiritType>>();
        foreach (var keyValue in _buildingOccupation)
        {
            // Keys become scene names, and the values are the same spirit lists the map holds.
            occupationToReturn.Add(keyValue.Key.scene.Name, keyValue.Value);
        }

        return occupationToReturn;
    }

    public bool HasBuilding(string buildingScene)
    {
        return BoatScenes.ContainsValue(buildingScene);
    }

    public int CountBuilding(string buildingScene)
    {
        // Counts placed instances, e.g. two sub IDs mapped to the same scene give 2.
        return BoatScenes.Values.Count(p => p == buildingScene);
    }

    public bool HasBuildingBeenBuiltBefore(string buildingScene)
    {
        return BoatScenesBuiltAtLeastOnce.ContainsValue(buildingScene);
    }

    public bool HasSlotAvailable(string buildingScene)
    {
        UpdateBuildingsOccupation();

        // A scene not placed on the boat has no slot. Otherwise there is room only while the
        // spirits assigned to that building data number fewer than its capacity, e.g. capacity 2
        // with 2 assigned gives false.
        if (BoatScenes.ContainsValue(buildingScene))
        {
            BoatBuildingData data = GameUtil.DataManager.GetBoatBuildingData(buildingScene);
            if (data == null || !_buildingOccupation.ContainsKey(data) || _buildingOccupation[data].Count >= data.capacity)
            {
                return false;
            }
            return true;
        }
        
        return false;
    }

    public BoatData GetCurrentBoatData()
    {
        int upperBound = _upgradeOrder.Count - 1;
        // Clamping keeps an index past the end on the last boat, e.g. UpgradeIndex 5 with three
        // entries reads index 2.
        int index = Mathf.Clamp(UpgradeIndex, 0, upperBound);
        return _upgradeOrder[index];
    }

    public BoatData GetNextUpgradeData()
    {
        // Null once the current boat is the last one, e.g. UpgradeIndex 2 with three entries gives
        // index 3, which is out of range.
        int index = UpgradeIndex + 1;
        if (index >= _upgradeOrder.Count)
        {
            return null;
        }
        return _upgradeOrder[index];
    }

    public void UpgradeBoat()
    {
        // StartCoroutine runs UpgradeBoatAsync up to its first yield right away, so it reads
        // GetNextUpgradeData before the index is incremented on the next line.
        StartCoroutine(UpgradeBoatAsync());
        UpgradeIndex++;
    }

    public void UpgradeBlueprints()
    {
        // Does nothing once every blueprint upgrade has been applied.
        if (blueprintUpgradeIndex >= blueprintUpgrades.Count) return;

        for (int i = 0; i < blueprintUpgrades[blueprintUpgradeIndex].buildings.Count; i++)
        {
            var building = blueprintUpgrades[blueprintUpgradeIndex].buildings[i];
            building.SetStatus(KnowledgeStatus.DISCOVERED, false);
        }

        for (int i = 0; i < blueprintUpgrades[blueprintUpgradeIndex].knowledges.Count; i++)
        {
            var knowledge = blueprintUpgrades[blueprintUpgradeIndex].knowledges[i];
            knowledge.SetStatus(KnowledgeStatus.DISCOVERED, false);
        }

        GameFlagManager.GetInstance().AddFlag(blueprintUpgrades[blueprintUpgradeIndex].flagToSet, false);
        ActionDelegateOverride.Invoke(BoatChanged);
        // The index advances last, so every step above refers to the same entry.
        blueprintUpgradeIndex++;
    }

    public void UpgradeImprovement()
    {
        ActionDelegateOverride.Invoke(BoatChanged);
    }

    private IEnumerator UpgradeBoatAsync()
    {
        BoatData nextBoat = GetNextUpgradeData();
        if (nextBoat != null)
        {
            GameUtil.EventManager.FireEvent(GameEventType.BOAT_UPGRADE_STARTED, null);
            
            // Additive loading keeps the current scenes loaded. The loop yields one frame at a
            // time until loading completes.
            AsyncOperation asyncLoadScene = SceneManager.LoadSceneAsync(nextBoat.scene.ScenePath, LoadSceneMode.Additive);
            while (!asyncLoadScene.isDone)
            {
                yield return null;
            }
            
            // Notifications follow in this order: upgrade ended, BoatUpgraded, BoatChanged, then
            // BOAT_UPGRADED.
            GameUtil.EventManager.FireEvent(GameEventType.BOAT_UPGRADE_ENDED, null);

            ActionDelegateOverride.Invoke(BoatUpgraded);
            ActionDelegateOverride.Invoke(BoatChanged);
            GameUtil.EventManager.FireEvent(GameEventType.BOAT_UPGRADED, null);
        }
    }

    public bool IsPointInConstructibleZone(Vector2 point)
    {
        // Strict comparisons exclude points lying exactly on the zone's edges.
        return (point.x < CurrentBoat.ConstructibleTopRight.x) && (point.x > CurrentBoat.ConstructibleBotLeft.x) &&
                (point.y > CurrentBoat.ConstructibleBotLeft.y) && (point.y < CurrentBoat.ConstructibleTopRight.y);
    }

    // Update the buildings occupation with the spirit that are actively chosen to be in buildings,
    // with the spirit being autoassigned or manually assigned if needed
    // MAKE SURE YOU UPDATE THOSE WHEN ADDING/REMOVING SPIRITS OR BUILDINGS FROM THE BOAT
    // AND WHEN ADDING/REMOVING BUILDINGS FROM THE BOAT
    private void UpdateBuildingsOccupation()
    {
        if (_buildingOccupation == null)
        {
            _buildingOccupation = new Dictionary<BoatBuildingData, List<SpiritType>>();
        }
        else
        {
            _buildingOccupation.Clear();
        }

        // Clear occupation and getting all the buildings present on the boat
        foreach (string buildingScene in BoatScenes.Values)
        {
            var buildingData = GameUtil.DataManager.GetBoatBuildingData(buildingScene);
            // Scenes without building data get no entry, so no spirit can be assigned there.
            // Scenes resolving to the same building data share one entry, so several placed copies
            // together hold at most one capacity's worth of spirits.
            if (buildingData != null && !_buildingOccupation.ContainsKey(buildingData))
            {
                _buildingOccupation.Add(buildingData, new List<SpiritType>());
            }
        }

        // Assigning the spirits chosen to be there
        foreach(SpiritType spirit in SpiritsStateManager.GetInstance().GetCurrentSpirits())
        {
            var spiritData = GameUtil.DataManager.GetSpiritData(spirit);
            var buildingData = GameUtil.DataManager.GetBoatBuildingData(spiritData.general._buildingScene.Name);
            
            if(buildingData != null && _buildingOccupation.ContainsKey(buildingData) && _buildingOccupation[buildingData].Count < buildingData.capacity)
            {
                _buildingOccupation[buildingData].Add(spirit);
            }
            else
            {
                // Fallback: the first TEMP_HOUSING building with a free place, in dictionary
                // enumeration order. If none has room, the spirit stays unassigned.
                foreach(var building in _buildingOccupation)
                {
                    if (building.Key.type == BuildingType.TEMP_HOUSING && building.Value.Count < building.Key.capacity)
                    {
                        building.Value.Add(spirit);
                        break;
                    }
                }
            }
        }

        // _buildingOccupation now contains all the required informations
        // Don't forget to fire BoatChanged in order for everyone to properly update from it
    }

    public void FindAllLadderCollidersOnBoat()
    {
        // The list is refilled in place, so anyone holding LaddersOnBoat sees the new contents.
        LaddersOnBoat.Clear();
        foreach(var sceneName in BoatScenes.Values)
        {
            // Scenes that cannot be loaded as streamed levels are logged and skipped.
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError("FindAllLadderCollidersOnBoat function is trying to load this invalid scene (maybe it was renamed?): " + sceneName);
                continue;
            }
            var tempScene = SceneManager.GetSceneByName(sceneName);
            foreach(var obj in tempScene.GetRootGameObjects().ToList())
            {
                // GetComponentsInChildren includes the root itself but skips inactive objects.
                // Only colliders on the LADDER layer are kept.
                LaddersOnBoat.AddRange(obj.GetComponentsInChildren<Collider2D>().ToList().FindAll(p => p.gameObject.layer == (int)LayerType.LADDER));
            }
        }
    }
}
