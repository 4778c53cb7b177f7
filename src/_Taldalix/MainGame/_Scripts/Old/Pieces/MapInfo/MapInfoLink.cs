/*
 * Ties a scene object to a saved map info record and turns saved records back into display data
 * for the map. SaveMapInfoLink builds a SavedMapInfoLink from the inspector settings and stores it
 * in the current save. The record is keyed by the scene name or an override key, plus a key
 * derived from the SerializationID; hidden links are removed instead of saved. The component's own
 * serialized state is only its unknown flag: Deserialize restores it and rewrites the record, and
 * NewSerializable writes a fresh one. The static GetInfoLinkData reads live game state (flags,
 * spirit status, cooldown and switch save data) to compute a progress value for each record.
 */
using System.Collections.Generic;
using UnityEngine;
using System;


[Serializable]
public struct MapInfoLinkData {
    public ResourceDisplayData resourceDisplay;

    public float progress;
    public bool isUnknown;

    public MapInfoLinkData(ResourceDisplayData resourceDisplay, float progress, bool isUnknown) {
        this.resourceDisplay = resourceDisplay;
        this.progress = progress;
        this.isUnknown = isUnknown;
    }
}

public class MapInfoLink : SerializableObject {
    public MapInfoType _infoType;
    public SerializationID _serializationID;

    [Tooltip("Normally, the scene name where the map info link is found is used to save it. It true, you can set a different key.")]
    public bool _overrideSaveKey;
    public string _overridenSaveKey;

    public GameFlag _gameFlag;
    public ItemData _itemData;

    public ResourceDisplayData _resourceDisplayData;

    public SpiritType _spiritType;
    [Tooltip("Will grey out resource display, when spirit has this status flag")]
    public StatusFlag _statusFlag;

    public LootGroupTable _shopTable;

    [Tooltip("If true, object is discovered when seen in camera. If false, is discovered when island is visited for the first time.")]
    public bool _changeToKnownWhenSeenInCamera;

    [Tooltip("If true, will never show in the map")]
    public bool _isHidden;


    /// <summary>
    /// Starts true and is changed by SaveMapInfoLink; this flag is all that Serialize stores.
    /// </summary>
    private bool _isUnknown = true;

    /// <summary>
    /// Set only when Awake subscribed to LevelReady, so OnDestroy unsubscribes only what was
    /// subscribed.
    /// </summary>
    private bool _isListeningToLevelChange;
    private CameraController _cameraController;


    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it fills the id from
    /// this object or its children.
    /// </summary>
    private void Reset() {
        _serializationID = GetComponentInChildren<SerializationID>();
    }

    protected override void Awake() {
        base.Awake();

        if (_cameraController == null) {
            _cameraController = GameUtil.ExplorationCamera.transform.GetComponentInParent<CameraController>();
        }

        // Only links in the InteractiveMap scene reload on every level-ready event.
        if (transform.root.gameObject.scene.name.Equals("InteractiveMap")) {
            LevelTransitioner.GetInstance().LevelReady += OnLevelReady;
            _isListeningToLevelChange = true;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        if (_isListeningToLevelChange) {
            LevelTransitioner.GetInstance().LevelReady -= OnLevelReady;
        }
    }

    private void OnLevelReady() {
        Load();
    }

    public void SaveMapInfoLink(bool isUnknown = false, bool seenInCamera = false) {
        // Without an id there is no save key, so nothing is written or removed.
        if (!_serializationID) {
            return;
        }

        long savabkeKey = SaveGame.GetSavableKeyFromId(_serializationID.GetSerializationID());
        // Hidden links are dropped from the save using the same key choice as saving: the override
        // key if it is set and non-empty, otherwise the scene name.
        if (_isHidden) {
            if (_overrideSaveKey && !String.IsNullOrEmpty(_overridenSaveKey)) {
                SaveManager.GetInstance().CurrentSaveGame.RemoveMapInfoLink(_overridenSaveKey, savabkeKey);
                return;
            }
            
            SaveManager.GetInstance().CurrentSaveGame.RemoveMapInfoLink(gameObject.scene.name, savabkeKey);
            return;
        }

        SavedMapInfoLink savedMapInfoLink = new SavedMapInfoLink();
        savedMapInfoLink.serializationId = savabkeKey; //if this is changed, check usages of GetSavableKeyFromId!!!
        savedMapInfoLink.infoType = _infoType;
        if (_itemData != null) {
            savedMapInfoLink.itemDataId = _itemData.name;
        }
        savedMapInfoLink.gameFlag = _gameFlag;
        if (_resourceDisplayData != null) {
            savedMapInfoLink.resourceDataTitle = _resourceDisplayData.name;
        }

        // Camera-gated links keep their unknown flag unless the call comes from Update's camera
        // sighting. For example, NewSerializable on such a link saves it as unknown, because
        // _isUnknown keeps its starting value of true.
        if (!_changeToKnownWhenSeenInCamera || seenInCamera) {
            _isUnknown = isUnknown;
        }

        if (savedMapInfoLink.infoType == MapInfoType.SPIRITS) {
            savedMapInfoLink.spiritType = _spiritType;
            savedMapInfoLink.statusFlag = _statusFlag;
        }

        // Shop item names are copied without duplicates, in the order the loot table yields them.
        if (savedMapInfoLink.infoType == MapInfoType.RACCOON_SHOP) {
            savedMapInfoLink.itemNames = new List<string>();
            foreach (var item in _shopTable.GetItemDatas()) {
                if (!savedMapInfoLink.itemNames.Contains(item.name)) {
                    savedMapInfoLink.itemNames.Add(item.name);
                }
            }
        }

        savedMapInfoLink.isUnknown = _isUnknown;

        if (_overrideSaveKey && !String.IsNullOrEmpty(_overridenSaveKey)) {
            // With an override key, TURTLE links are saved only when they have item data, and
            // every other type is always saved. Without an override key, all types are saved under
            // the scene name.
            if ((_infoType == MapInfoType.TURTLE && _itemData != null) || _infoType != MapInfoType.TURTLE) {
                SaveManager.GetInstance().CurrentSaveGame.AddMapInfoLink(_overridenSaveKey, savedMapInfoLink);
            }            
        } else {
            SaveManager.GetInstance().CurrentSaveGame.AddMapInfoLink(gameObject.scene.name, savedMapInfoLink);
        }
    }

    /// <summary>
    /// Uses the same key choice as the hidden branch of SaveMapInfoLink.
    /// </summary>
    public void RemoveMapInfoLinkFromSave() {
        long savabkeKey = SaveGame.GetSavableKeyFromId(_serializationID.GetSerializationID());
        if (_overrideSaveKey && !String.IsNullOrEmpty(_overridenSaveKey)) {
            SaveManager.GetInstance().CurrentSaveGame.RemoveMapInfoLink(_overridenSaveKey, savabkeKey);
            return;
        }

        SaveManager.GetInstance().CurrentSaveGame.RemoveMapInfoLink(gameObject.scene.name, savabkeKey);
    }


    public void Update() {
        // Polls the camera every frame until the link is seen. For a non-hidden link, the save
        // then sets _isUnknown to false, which ends the polling.
        if (_changeToKnownWhenSeenInCamera && _isUnknown) {
            if (_cameraController.IsObjectInCamera(_serializationID.transform, true)) {
                SaveMapInfoLink(false, true);
            }
        }
    }


    private bool ValidateMapInfo(MapInfoType mapInfoType) {
        return ValidateMapInfo();
    }

    private bool ValidateMapInfo(SerializationID serializationID) {
        return ValidateMapInfo();
    }

    private bool IsSerialized() {
        switch (_infoType) {
            case MapInfoType.EVENT_ITEM:
            case MapInfoType.CRATES:
            case MapInfoType.TURTLE:
            case MapInfoType.IMPORTANT_CHEST:
            case MapInfoType.RACCOON_SHOP:
            case MapInfoType.COLLECTABLE_SHEEP:
            case MapInfoType.SHRINE:
            case MapInfoType.SPIRITS:
            case MapInfoType.MISC_CHEST:
            case MapInfoType.MISC_DIVING_TREASURE:
                return false;

            default:
                return true;
        }
    }

    private bool ValidateMapInfo() {
        if (IsSerialized() && serializable == null) {
            return false;
        }

        switch (_infoType) {
            case MapInfoType.WOODCUTTING:
            case MapInfoType.MINING:
            case MapInfoType.BERRY_BUSH:
            case MapInfoType.MUSHROOM:
                return serializable is TimeCooldownEnabler;

            case MapInfoType.EVENT_ITEM:
            case MapInfoType.CRATES:
            case MapInfoType.TURTLE:
            case MapInfoType.RACCOON_SHOP:
                return true;

            case MapInfoType.COLLECTABLE_SHEEP:
            case MapInfoType.SHRINE:
            case MapInfoType.SPIRITS:
                return true;

            case MapInfoType.IMPORTANT_CHEST:
            case MapInfoType.MISC_CHEST:
                return serializable is SaveISerializable;

            case MapInfoType.MISC_DIVING_TREASURE:
                return true;

            default:
                return false;
        }
    }

    /// <summary>
    /// ISerializable component on the id's object, or null when no id is set.
    /// </summary>
    public ISerializable serializable {
        get {
            if (_serializationID == null) {
                return null;
            }

            ISerializable serializable = _serializationID.GetComponent<ISerializable>();
            return serializable;
        }
    }

    public static MapInfoLinkData GetInfoLinkData(SavedMapInfoLink savedInfoLink) {
        // Starts from an empty ResourceDisplayData whose name and sprite are null. Record types
        // that never replace it, such as MISC_DIVING_TREASURE or crates without a resource title,
        // are then dropped by MapResourcesDisplay unless the record is unknown.
        ResourceDisplayData resourceDisplay = ScriptableObject.CreateInstance<ResourceDisplayData>();
        resourceDisplay.sprite = null;
        resourceDisplay.displayName = null;

        float progress = 0f;

        // Harvestable types read the item by its saved id and take their progress from the saved
        // cooldown.
        if (savedInfoLink.infoType == MapInfoType.WOODCUTTING || savedInfoLink.infoType == MapInfoType.MINING || savedInfoLink.infoType == MapInfoType.BERRY_BUSH || savedInfoLink.infoType == MapInfoType.MUSHROOM) {
            ItemData itemData = GameUtil.DataManager.GetItemData(savedInfoLink.itemDataId);

            resourceDisplay.displayName = itemData.displayName;
            resourceDisplay.sprite = itemData.sprite;
            resourceDisplay.name = itemData.name;
            progress = GetTimeCooldownEnableProgress(savedInfoLink.serializationId);
        }

        else if (savedInfoLink.infoType == MapInfoType.EVENT_ITEM || savedInfoLink.infoType == MapInfoType.TURTLE) {
            if (!string.IsNullOrEmpty(savedInfoLink.itemDataId)) {
                ItemData itemData = GameUtil.DataManager.GetItemData(savedInfoLink.itemDataId);
                resourceDisplay.displayName = itemData.displayName;
                resourceDisplay.sprite = itemData.sprite;
                resourceDisplay.name = itemData.name;
            }

            // -1000 marks one-off items as having no growth to show.
            progress = -1000;
        }

        else if (savedInfoLink.infoType == MapInfoType.CRATES) {
            progress = -1000;
            if (!string.IsNullOrEmpty(savedInfoLink.resourceDataTitle)) {
                resourceDisplay = GameUtil.DataManager.GetResourceDisplayData(savedInfoLink.resourceDataTitle);
            }
        }

        else if (savedInfoLink.infoType == MapInfoType.COLLECTABLE_SHEEP || savedInfoLink.infoType == MapInfoType.SHRINE) {
            // Progress is 1 while the game flag is unset and stays 0 once the flag is set.
            if (!GameFlagManager.GetInstance().HasFlag(savedInfoLink.gameFlag)) {
                progress = 1f;
            }
            if (!string.IsNullOrEmpty(savedInfoLink.resourceDataTitle)) {
                resourceDisplay = GameUtil.DataManager.GetResourceDisplayData(savedInfoLink.resourceDataTitle);
            }
        }

        else if (savedInfoLink.infoType == MapInfoType.IMPORTANT_CHEST || savedInfoLink.infoType == MapInfoType.MISC_CHEST) {
            progress = GetPersistentSwitchProgress(savedInfoLink.serializationId);

            if (!string.IsNullOrEmpty(savedInfoLink.resourceDataTitle)) {
                resourceDisplay = GameUtil.DataManager.GetResourceDisplayData(savedInfoLink.resourceDataTitle);
            }
        }

        else if (savedInfoLink.infoType == MapInfoType.MISC_DIVING_TREASURE) {

        }

        else if (savedInfoLink.infoType == MapInfoType.SPIRITS) {
            // Progress is 1 while the spirit lacks the status flag. Once the spirit has it,
            // progress stays 0, and the resource piece shows its not-available mask.
            if (!SpiritsStateManager.GetInstance().HasFlag(savedInfoLink.spiritType, savedInfoLink.statusFlag)) {
                progress = 1f;
            }

            if (!string.IsNullOrEmpty(savedInfoLink.resourceDataTitle)) {
                resourceDisplay = GameUtil.DataManager.GetResourceDisplayData(savedInfoLink.resourceDataTitle);
            }
        }

        return new MapInfoLinkData(resourceDisplay, progress, savedInfoLink.isUnknown);
    }

    /// <summary>
    /// Only RACCOON_SHOP records carry item names; any other type yields null.
    /// </summary>
    public static List<string> GetShopItems(SavedMapInfoLink savedInfoLink) {
        if (savedInfoLink.infoType == MapInfoType.RACCOON_SHOP) {
            return savedInfoLink.itemNames;
        }
        else {
            return null;
        }
    }

    /// <summary>
    /// Returns the fraction of the saved cooldown elapsed at the current day time, clamped to 0..1.
    /// For example, start 100, end 200 and now 150 give 0.5. A window whose start is not before its
    /// end counts as complete (1).
    /// </summary>
    private static float GetTimeCooldownEnableProgress(long serializationId) {
        var savedTimeCooldown = DataSerializer.Deserialize<TimeCooldownEnablerData>(SaveManager.GetInstance().CurrentSaveGame.GetSavableObjectData(serializationId));

        if (savedTimeCooldown.startTime < savedTimeCooldown.endTime) {
            return Mathf.Clamp01((GameUtil.DayScheduleManager._currentTime - savedTimeCooldown.startTime) / (savedTimeCooldown.endTime - savedTimeCooldown.startTime));
        }
        else {
            return 1f;
        }
    }

    /// <summary>
    /// Gives 1 when the saved switch was never initialized or is off, and 0 when it is on.
    /// </summary>
    private static float GetPersistentSwitchProgress(long serializationId) {
        PersistentSwitchSaveState switchSaveData = DataSerializer.Deserialize<PersistentSwitchSaveState>(SaveManager.GetInstance().CurrentSaveGame.GetSavableObjectData(serializationId));
        if (!switchSaveData._initialized) {
            return 1f;
        }

        if (!switchSaveData._switchState) {
            return 1f;
        }

        return 0f;
    }

    /// <summary>
    /// Only the unknown flag goes through the serializable system; the record itself lives in the
    /// save's map info links.
    /// </summary>
    public override byte[] Serialize() {
        return DataSerializer.Serialize(_isUnknown);
    }

    /// <summary>
    /// Restores the flag and rewrites the record so it matches the loaded state.
    /// </summary>
    public override void Deserialize(byte[] data) {
        _isUnknown = DataSerializer.Deserialize<bool>(data);
        SaveMapInfoLink(_isUnknown);
    }

    /// <summary>
    /// Runs when no saved data exists and writes a record with the default flags.
    /// </summary>
    public override void NewSerializable() {
        SaveMapInfoLink();
    }
}
