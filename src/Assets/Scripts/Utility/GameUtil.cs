using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class GameUtil {

    public class CachedSplitString {
        public string[] splitAnimationEvents;
    }

    private static GraphicsQuality _graphicsQualitySetting = GraphicsQuality.HIGH;

    public static GraphicsQuality GraphicsQualitySetting { get => _graphicsQualitySetting; set => _graphicsQualitySetting = value; }

	private static PlayerInput _playerInput;

    public static PlayerInput Input {
        get {
            if (_playerInput == null) {
                _playerInput = new PlayerInput();
            }
            return _playerInput;
        }
    }

    private static PlayerController _playerController;

    public static PlayerController MainPlayerController {
        get => _playerController;
        set { _playerController = value; }
    }

    public static bool CoopMode {
        get => PlayerCharacter._controller.IsPlayerControlled() && CatCharacter._controller.IsPlayerControlled();
    }

    public static float Wind {
        get;
        set;
    }

    public static bool MainPlayerAnyButtonPressed() {
        return
            MainPlayerController.GetActionStart(InputType.ACTION_ACCEPT) ||
            MainPlayerController.GetActionStart(InputType.ACTION_ACCEPT_ALTERNATIVE) ||
            MainPlayerController.GetActionStart(InputType.INTERACT) ||
            MainPlayerController.GetActionStart(InputType.ACTION_CANCEL) ||
            MainPlayerController.GetActionStart(InputType.JUMP) ||
            MainPlayerController.GetActionStart(InputType.DASH) ||
            MainPlayerController.GetActionStart(InputType.EXPAND_EVERLIGHT) ||
            MainPlayerController.GetActionStart(InputType.DEPRECATED_TRADE_CONFIRM) ||
            MainPlayerController.GetActionStart(InputType.DEPRECATED_TRADE_CANCEL);
    }

    public static string LocalizeText(string key) {
        Debug.LogWarning("Localization: This system is no longer supported");
        return key;
    }

    private static MainThreadDispatcherManager _mainThreadDispatcherManager;

    public static MainThreadDispatcherManager MainThreadDispatcherManager {
        get => _mainThreadDispatcherManager;
        set { _mainThreadDispatcherManager = value; }
    }

    private static Camera _uiCamera;

    /// <summary>
    /// UI Camera, if not present then mainCamera
    /// </summary>
    public static Camera UICamera {
        get {
            if (_uiCamera == null) {
                GameObject uiCameraObject = GameObject.FindGameObjectWithTag("UICamera");
                if (uiCameraObject != null) {
                    _uiCamera = uiCameraObject.GetComponent<Camera>();
                } else {
                    return mainCamera;
                }
            }
            return _uiCamera;
        }
    }

    private static tk2dCamera _mapCamera;

    public static tk2dCamera MapCamera {
        get {
            if (_mapCamera == null) {
                _mapCamera = NavSystem._navMap._mapCamera;
            }
            return _mapCamera;
        }
        set { _mapCamera = value; }
    }

    private static Camera _gridCamera;

    /// <summary>
    /// Grid Camera, if not present then mainCamera
    /// </summary>
    public static Camera GridCamera {
        get {
            if (_gridCamera == null) {
                GameObject gridCameraObject = GameObject.FindGameObjectWithTag("GridCamera");
                if (gridCameraObject != null) {
                    _gridCamera = gridCameraObject.GetComponent<Camera>();
                } else {
                    return mainCamera;
                }
            }
            return _gridCamera;
        }
    }

    private static GameObject _playerObject;

    public static GameObject PlayerObject {
        get {
            if (_playerObject == null) {
                _playerObject = GameObject.FindGameObjectWithTag("Player");
            }
            return _playerObject;
        }
    }

    private static Character _playerCharacter;

    public static Character PlayerCharacter {
        get {
            if (_playerCharacter == null) {
                _playerCharacter = PlayerObject.GetComponent<Character>();
            }
            return _playerCharacter;
        }
    }

    private static EverlightStats _playerEverlightStats;

    public static EverlightStats PlayerEverlightStats {
        get {
            if (_playerEverlightStats == null) {
                _playerEverlightStats = PlayerObject.GetComponent<EverlightStats>();
            }
            return _playerEverlightStats;
        }
    }

    private static GameObject _catObject;

    public static GameObject CatObject {
        get {
            if (_catObject == null) {
                _catObject = GameObject.FindGameObjectWithTag("Cat");
            }
            return _catObject;
        }
    }

    private static Character _catCharacter;

    public static Character CatCharacter {
        get {
            if (_catCharacter == null) {
                _catCharacter = CatObject.GetComponent<Character>();
            }
            return _catCharacter;
        }
    }

    private static EverlightStats _catEverlightStats;

    public static EverlightStats CatEverlightStats {
        get {
            if (_catEverlightStats == null) {
                _catEverlightStats = CatObject.GetComponent<EverlightStats>();
            }
            return _catEverlightStats;
        }
    }

    private static SeenObjectsManager _seenObjectsManager;

    public static SeenObjectsManager SeenObjectsManager { get => _seenObjectsManager; set => _seenObjectsManager = value; }

    private static GameObject _playerDynamicCameraBounds;

    public static GameObject PlayerDynamicCameraBounds {
        get {
            if (_playerDynamicCameraBounds == null) {
                _playerDynamicCameraBounds = GameObject.FindGameObjectWithTag("DynamicCameraBounds");
            }
            return _playerDynamicCameraBounds;
        }
    }

    private static CameraBounds _playerStaticCameraBounds;

    public static CameraBounds PlayerStaticCameraBounds {
        get {
            if (_playerStaticCameraBounds == null) {
                _playerStaticCameraBounds = GameObject.FindGameObjectWithTag("StaticCameraBounds").GetComponent<CameraBounds>();
            }
            return _playerStaticCameraBounds;
        }
    }

    private static tk2dCamera _explorationCamera;

    public static tk2dCamera ExplorationCamera {
        get {
            if (_explorationCamera == null && mainCamera != null) {
                _explorationCamera = mainCamera.GetComponent<tk2dCamera>();
            }
            return _explorationCamera;
        }
    }

    private static Camera _mainCamera;

    public static Camera mainCamera {
        get {
            if (_mainCamera == null) {
                GameObject mainCameraObject = GameObject.FindGameObjectWithTag("MainCamera");
                if (mainCameraObject) {
                    _mainCamera = mainCameraObject.GetComponent<Camera>();
                }
            }
            return _mainCamera;
        }
    }

    public static AudioManager _playerAudioManager;

    public static AudioManager PlayerAudioManager {
        get {
            if (_playerAudioManager == null && PlayerObject != null) {
                _playerAudioManager = PlayerObject.GetComponentInChildren<AudioManager>();
            }
            return _playerAudioManager;
        }
    }

    private static PathfinderManager _pathfinderManager;

    public static PathfinderManager PathfinderManager { get => _pathfinderManager; set { _pathfinderManager = value; } }

    private static PassthroughMerger _passthroughMerger;

    public static PassthroughMerger PassthroughMerger { get => _passthroughMerger; set { _passthroughMerger = value; } }

    public static CurrencyManager _currencyManager;

    public static CurrencyManager CurrencyManager {
        get {
            if (_currencyManager == null && PlayerObject != null) {
                _currencyManager = GameObject.FindGameObjectWithTag("CurrencyManager")?.GetComponent<CurrencyManager>();
            }
            return _currencyManager;
        }
    }

    private static DataManager _dataManager;

    public static DataManager DataManager { get => _dataManager; set { _dataManager = value; } }

    private static GameStatsRecorder _gameStatsRecorder;

    public static GameStatsRecorder GameStatsRecorder { get => _gameStatsRecorder; set => _gameStatsRecorder = value; }
  
    private static MusicManager _musicManager;

    public static MusicManager MusicManager {
        get {
            if (_musicManager == null) {
                _musicManager = GameObject.FindGameObjectWithTag("MusicManager")?.GetComponent<MusicManager>();
            }
            return _musicManager;
        }
    }

    private static OutfitModifier _outfitModifierManager;

    public static OutfitModifier OutfitModifierManager {
        get {
            if (_outfitModifierManager == null && PlayerObject != null) {
                GameObject outfitModifierManagerObject = GameObject.FindGameObjectWithTag("OutfitModifierManager");
                if (outfitModifierManagerObject) {
                    _outfitModifierManager = outfitModifierManagerObject.GetComponent<OutfitModifier>();
                }
            }
            return _outfitModifierManager;
        }
    }

    private static DynamicTextManager _dynamicTextManager;

    public static DynamicTextManager DynamicTextManager {
        get {
            if (_dynamicTextManager == null) {
                _dynamicTextManager = GameObject.FindGameObjectWithTag("DynamicTextManager").GetComponent<DynamicTextManager>();
            }
            return _dynamicTextManager;
        }
    }

    public static DynamicHintSystem DynamicHintSystem { get; set; }
    public static FontManager FontManager { get; set; }

    private static KnowledgeManager _knowledgeManager;

    public static KnowledgeManager KnowledgeManager {
        get {
            if (_knowledgeManager == null) {
                _knowledgeManager = UnityEngine.Object.FindObjectOfType<KnowledgeManager>();
            }
            return _knowledgeManager;
        }
        set {
            _knowledgeManager = value;
        }
    }

    private static AttentionManager _attentionManager;

    public static AttentionManager AttentionManager { get => _attentionManager; set => _attentionManager = value; }

    private static CylevoActivityLog _activityLog;

    public static CylevoActivityLog ActivityLog { get => _activityLog; set => _activityLog = value; }

    private static GameEventManager _eventManager;

    public static GameEventManager EventManager { get => _eventManager; set => _eventManager = value; }

    private static ZoneTextManager _zoneTextManager;

    public static ZoneTextManager ZoneTextManager { get => _zoneTextManager; set => _zoneTextManager = value; }

    private static VoiceoverManager _voiceoverManager;

    public static VoiceoverManager VoiceoverManager { get => _voiceoverManager; set => _voiceoverManager = value; }

    private static ScreenshakeManager _screenshakeManager;

    public static ScreenshakeManager ScreenshakeManager { get => _screenshakeManager; set => _screenshakeManager = value; }

    private static VibrationManager _vibrationManager;

    public static VibrationManager VibrationManager { get => _vibrationManager; set => _vibrationManager = value; }

    private static CameraVignetteManager _vignetteManager;

    public static CameraVignetteManager VignetteManager { get => _vignetteManager; set => _vignetteManager = value; }

    private static GlyphsManager _glyphsManager;

    public static GlyphsManager GlyphsManager { get => _glyphsManager; set => _glyphsManager = value; }

    public static BoatManager BoatManager { get; set; }
    public static SheepManager SheepManager { get; set; }
    public static CollectionsManager CollectionsManager { get; set; }
    public static DailyQuestManager DailyQuestManager { get; set; }
    public static DocumentManager DocumentManager { get; set; }
    public static ControllersManager ControllersManager { get; set; }
    public static UpdateManager UpdateManager { get; set; }
    public static PinnedBuildingQuestManager PinnedBuildingQuestManager { get; set; }
	
    private static LevelSettings _currentLevel;
	
    public static LevelSettings CurrentLevel {
        get {
            if (_currentLevel == null) {
                _currentLevel = UnityEngine.Object.FindObjectOfType<LevelSettings>();
            }
            return _currentLevel;
        }
    }

    private static AudioListener _audioListener;

    public static AudioListener AudioListener {
        get {
            if (_audioListener == null) {
                _audioListener = ExplorationCamera.transform.parent.GetComponentInChildren<AudioListener>();
            }
            return _audioListener;
        }
    }

    private static ScheduleManager _dayScheduleManager;

    public static ScheduleManager DayScheduleManager { get => _dayScheduleManager; set => _dayScheduleManager = value; }

    private static ConversationDatabase _conversationDatabase;

    public static ConversationDatabase ConversationDatabase { get => _conversationDatabase; set => _conversationDatabase = value; }

    private static ParallaxManager _parallaxManager;

    public static ParallaxManager ParallaxManager { get => _parallaxManager; set => _parallaxManager = value; }

    private static BoatMovementManager _boatMovementManager;

    public static BoatMovementManager BoatMovementManager { get => _boatMovementManager; set => _boatMovementManager = value; }

    private static BoatStopperManager _boatStopperManager;

    public static BoatStopperManager BoatStopperManager { get => _boatStopperManager; set => _boatStopperManager = value; }

    private static AgendaTargetManager _agendaTargetManager;

    public static AgendaTargetManager AgendaTargetManager {
        get {
            if (_agendaTargetManager == null) {
                _agendaTargetManager = new AgendaTargetManager();
            }
            return _agendaTargetManager;
        }
    }

    private static ColorChangeDispatcher _colorChanges;

    public static ColorChangeDispatcher tagColorChanges {
        get {
            if (_colorChanges == null) {
                _colorChanges = new ColorChangeDispatcher();
            }
            return _colorChanges;
        }
    }

    private static CameraLutLayerManager _lutManager;

    public static CameraLutLayerManager LutManager { get => _lutManager; set => _lutManager = value; }

    private static WaterShaderDataManager _waterShaderManager;

    public static WaterShaderDataManager WaterShaderDataManager { get => _waterShaderManager; set => _waterShaderManager = value; }

    private static SpawnPointsManager _spawnPointsManager;

    public static SpawnPointsManager SpawnPointsManager { get => _spawnPointsManager; set => _spawnPointsManager = value; }


    private static CylevoTextParser _cylevoTextParser;

    public static CylevoTextParser CylevoTextParser { get => _cylevoTextParser; set => _cylevoTextParser = value; }

    private static NavSystem _navSystem;

    public static NavSystem NavSystem { get => _navSystem; set => _navSystem = value; }

    private static MainInventory _mainInventory;

    public static MainInventory MainInventory {
        get {
            if (_mainInventory == null) {
                GameObject mainInventoryObject = GameObject.FindGameObjectWithTag("MainInventory");
                _mainInventory = mainInventoryObject == null ? null : mainInventoryObject.GetComponent<MainInventory>();
            }
            return _mainInventory;
        }
    }

    private static Critter_Systems _critterSystems;

    public static Critter_Systems CritterSystems {
        get {
            if (_critterSystems == null) {
                _critterSystems = UnityEngine.Object.FindObjectOfType<Critter_Systems>();
            }
            return _critterSystems;
        }
    }

    private static QuestManager _questManager;

    public static QuestManager QuestManager { get => _questManager; set => _questManager = value; }

    private static TimeSliceManager _timeSliceManager;

    public static TimeSliceManager TimeSliceManager { get => _timeSliceManager; set => _timeSliceManager = value; }

    private static SpiritLoader _spiritLoader;

    public static SpiritLoader SpiritLoader { get => _spiritLoader; set => _spiritLoader = value; }

    public static SceImeDialogManager PS4DialogManager { get; set; }

    public static void AddPhysicsManager(PhysicsManager pm) {
        _physicsManagers.Add(pm);
        ActionDelegateOverride.Invoke(OnNewPhysicsManager, pm);
    }

    public static void RemovePhysicsManager(PhysicsManager pm) {
        _physicsManagers.Remove(pm);
    }

    public static List<PhysicsManager> GetPhysicsManagers() {
        return new List<PhysicsManager>(_physicsManagers);
    }

    public static bool isInTravelScene {
        get {
            return _boatMovementManager != null;
        }
    }
    public static ActionDelegate<Action<PhysicsManager>> OnNewPhysicsManager = new ActionDelegate<Action<PhysicsManager>>();
    static List<PhysicsManager> _physicsManagers = new List<PhysicsManager>();

    static Dictionary<int, SpiritManager> _spiritManagers = new Dictionary<int, SpiritManager>();

    [Serializable]
    public struct SerializableVector2 {
        public float x;
        public float y;
    }

    [Serializable]
    public struct SerializableVector3 {
        public float x;
        public float y;
        public float z;
    }

    public static SpiritManager GetSpiritManager(SpiritType spiritType) {
        if (_spiritManagers.ContainsKey((int)spiritType)) {
            return _spiritManagers[(int)spiritType];
        }
        return null;
    }

    public static Inventory GetInventoryBySpiritType(SpiritType spiritType) {
        if (spiritType == SpiritType.NONE || spiritType == SpiritType.STELLA || spiritType == SpiritType.CAT) {
            return MainInventory;
        }
        SpiritManager spiritManager = GetSpiritManager(spiritType);
        if (spiritManager == null) {
            return null;
        }
        Character spiritCharacter = spiritManager.GetComponent<Character>();
        if (spiritCharacter == null) {
            return null;
        }
        return spiritCharacter._inventory;
    }

    public static void AddSpiritManager(SpiritManager spiritManager) {
        _spiritManagers.Add((int)spiritManager._type, spiritManager);
    }

    public static void RemoveSpiritManager(SpiritManager spiritManager) {
        _spiritManagers.Remove((int)spiritManager._type);
    }

    public static readonly int layerGround = 1 << (int)LayerType.NAVIGATION;

    public static int GetLayerMaskFromLayer(int layer) {
        return Physics2D.GetLayerCollisionMask(layer);
    }

    public static void ChangeMeshColor(Mesh mesh, Color color) {
        if (mesh != null) {
            Vector3[] vertices = mesh.vertices;
            Color32[] colors = new Color32[vertices.Length];

            for (int i = 0; i < vertices.Length; i++)
                colors[i] = color;

            mesh.colors32 = colors;
        }
    }

    public static void RunThroughEnumerator(IEnumerator enumerator) {
        while (enumerator.MoveNext());
    }

    public static T CreateGameObject<T>(Transform parent, string name) where T : Component {
        return CreateGameObject(parent, name).AddComponent<T>();
    }

    public static GameObject CreateGameObject(Transform parent, string name) {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        gameObject.transform.localScale = Vector3.one;
        return gameObject;
    }

    public static bool RobustAudioSourceIsPlaying(AudioSource audioSource) {
        if (audioSource == null) {
            return false;
        }
        if (Application.isFocused) {
            return audioSource.isPlaying;
        } else {
            if (!audioSource.loop) {
                if (audioSource.clip == null || audioSource.time >= audioSource.clip.length) {
                    return false;
                }
            }
            return true;
        }
    }

    public static PlatformType GetPlatformType(bool considerEditor = false) {
        return
            #if UNITY_EDITOR && !UNITY_GAMECORE
            considerEditor ? PlatformType.WINDOWS | PlatformType.EDITOR : PlatformType.WINDOWS;
            #elif UNITY_GAMECORE
            PlatformType.GAMECORE;
            #elif UNITY_PS4
            PlatformType.PS4;
            #elif UNITY_WINRT
            PlatformType.WINRT;
            #elif UNITY_SWITCH
            PlatformType.SWITCH;
            #else // assume windows is the default if none of those are set
            PlatformType.WINDOWS;
            #endif
    }

    public static bool IsConsole() {
        return PlatformType.CONSOLE.HasFlag(GetPlatformType());
    }

    public static InputType GetLocalizedBackButton() {
        #if UNITY_EDITOR || (UNITY_WINRT && !UNITY_XBOXONE) || UNITY_PS4 || UNITY_SWITCH || UNITY_GAMECORE
        return InputType.UI_CANCEL;
        #elif UNITY_XBOXONE
        return InputType.DEPRECATED_ACTION_MENU;
        #else
        return InputType.UI_CANCEL;
        #endif
    }

    public static InputType GetLocalizedAcceptButton() {
        #if UNITY_EDITOR || (UNITY_WINRT && !UNITY_XBOXONE) || UNITY_PS4 || UNITY_SWITCH || UNITY_GAMECORE
            return InputType.DEPRECATED_ACTION_MENU;
        #elif UNITY_XBOXONE
            return InputType.UI_CANCEL;
        #else
            return InputType.DEPRECATED_ACTION_MENU;
        #endif
    }

    static List<float> _timeModifiers = new List<float>();

    public static void AddTimeModifier(float timeModifier) {
        _timeModifiers.Add(timeModifier);
        UpdateTimeScale();
    }

    public static void RemoveTimeModifier(float timeModifier) {
        _timeModifiers.Remove(timeModifier);
        UpdateTimeScale();
    }

    private static void UpdateTimeScale() {
        float finalTimeScale = 1;
        for (int i = 0; i < _timeModifiers.Count; i++) {
            finalTimeScale *= _timeModifiers[i];
        }
        Time.timeScale = finalTimeScale;
    }

    public static float GetCurrentTime(TimeMode timeMode) {
        return timeMode == TimeMode.GAME_TIME ? Time.time : DayScheduleManager._currentTime;
    }

    public static void AddTempFlag(GameFlag flag) {
        GameFlagManager.GetInstance().AddFlag(flag, true);
    }

    public static void RemoveTempFlag(GameFlag flag) {
        GameFlagManager.GetInstance().RemoveFlag(flag);
    }

    public static bool IsSceneLoaded(SceneField sceneField) {
        return IsScenePathLoaded(sceneField.ScenePath);
    }

    public static bool IsSceneLoaded(string sceneName) {
        return SceneManager.GetSceneByName(sceneName).isLoaded;
    }

    public static bool IsScenePathLoaded(string scenePath) {
        return SceneManager.GetSceneByPath("Assets/" + scenePath + ".unity").isLoaded;
    }

    public static RenderTextureFormat GetDefaultRenderTextureFormat() {
        return RenderTextureFormat.BGRA32;
    }

    public static Texture2D CreateTempTexture(Texture sourceTexture) {
        RenderTexture renderTexture = RenderTexture.GetTemporary(sourceTexture.width, sourceTexture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
        Graphics.Blit(sourceTexture, renderTexture);
        RenderTexture previous = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D destTexture = new Texture2D(sourceTexture.width, sourceTexture.height);
        destTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        destTexture.Apply();
        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(renderTexture);
        return destTexture;
    }

    public static Transform LevelSpawnedObjectHolder => LevelTransitioner.GetInstance() != null && LevelTransitioner.GetInstance().CurrentLevel != null ? LevelTransitioner.GetInstance().CurrentLevel.spawnedObjectHolder : PlayerObject.transform.root;
  
    public static string GetGameObjectPath(GameObject go) {
        Transform current = go.transform;
        var builder = new StringBuilder(go.transform.name);
        while (current.parent != null) {
            builder.Insert(0, "\\");
            current = current.parent;
            builder.Insert(0, current.name);
        }

        return builder.ToString();
    }
    
    public static void IgnoreAllRigibodyColliders(Rigidbody2D rb, Collider2D collider, Collider2D[] colliderPool, bool mustIgnore) {
        if (rb == null || collider == null) return;

        int numColliders = rb.GetAttachedColliders(colliderPool);
        for (int i = 0; i < numColliders; i++) {
            Physics2D.IgnoreCollision(colliderPool[i], collider, mustIgnore);
        }
    }

    public static void ResizeStructList<T>(List<T> list, int newSize) where T : struct {
        if (newSize == 0) {
            list.Clear();
        }
        if (list.Count > newSize) {
            list.RemoveRange(newSize, list.Count - newSize);
        } else if (list.Count < newSize) {
            list.Capacity = Mathf.Max(list.Capacity, newSize);
            int iterations = newSize - list.Count;
            if (list.Count == 0 && iterations > 0) {
                list.Add(new T());
                iterations--;
            }
            for (int i = 0; i < iterations; i++) {
                list.Add(list[0]);
            }
        }
    }

    public static void ResizeArray<T>(ref T[,] original, int newCoNum, int newRoNum) {
        T[,] newArray = new T[newCoNum, newRoNum];
        int columnCount = original.GetLength(1);
        int columnCountNew = newRoNum;
        int copyLength = Math.Min(columnCount, columnCountNew);
        int lastRow = Math.Min(original.GetUpperBound(0), newCoNum - 1);
        for (int i = 0; i <= lastRow; i++) {
            Array.Copy(original, i * columnCount, newArray, i * columnCountNew, copyLength);
        }
        original = newArray;
    }

    public static void ResizeClassList<T>(List<T> list, int newSize) where T : class {
        if (newSize == 0) {
            list.Clear();
        }
        if (list.Count > newSize) {
            list.RemoveRange(newSize, list.Count - newSize);
        } else if (list.Count < newSize) {
            list.Capacity = Mathf.Max(list.Capacity, newSize);
            int iterations = newSize - list.Count;
            for (int i = 0; i < iterations; i++) {
                list.Add(null);
            }
        }
    }

    public static bool UseComparisonOperator(int count, int target, ComparisonOperator comparisonOperator) {
        switch (comparisonOperator) {
            case ComparisonOperator.GREATER_OR_EQUAL:
                return count >= target;
            case ComparisonOperator.GREATER:
                return count > target;
            case ComparisonOperator.EQUAL:
                return count == target;
            case ComparisonOperator.NOT_EQUAL:
                return count != target;
            case ComparisonOperator.SMALLER_OR_EQUAL:
                return count <= target;
            case ComparisonOperator.SMALLER:
                return count < target;
            case ComparisonOperator.ALWAYS:
                return true;
            case ComparisonOperator.NEVER:
                return false;
        }
        Debug.LogError("Comparison operator is not within defined parameter. Define parameters for every possible value.");
        return false;
    }

    public static void ChangeZLayer(Rigidbody2D rb, float zLayer) {
        //There is a bug in Rigidbody2D.position and Rigidbody.transform.position where it doesn't correctly set the Z layer
        //To work around it we can set the transform before interpolation where interpolation settings have been set to none temporarily
        RigidbodyInterpolation2D tempInterpolation = rb.interpolation;
        rb.interpolation = RigidbodyInterpolation2D.None;
        rb.transform.position = new Vector3(rb.transform.position.x, rb.transform.position.y, zLayer);
        rb.interpolation = tempInterpolation;
    }

    public static IEnumerator ApplyOffset(Rigidbody2D rb, Vector2 offset, Vector3 time, bool handleCharacterDirection) {

        //Direction Handling
        if (handleCharacterDirection) {
            Character character = rb.GetComponent<Character>();
            if (character != null) {
                offset.x *= Mathf.Sign(character._behaviourManager.lastActiveDirection.x);
            }
        }

        //Time conversion so we can use movetowards for Vector2
        Vector2 changeRate = Vector3.zero;
        changeRate.x = Mathf.Abs(time.x > 0 ? offset.x / time.x : offset.x * 1000);
        changeRate.y = Mathf.Abs(time.y > 0 ? offset.y / time.y : offset.y * 1000);

        Vector2 remainingOffset = offset;
        YieldInstruction wait = new WaitForFixedUpdate();

        //Interpolation Handling
        RigidbodyInterpolation2D interpolation = rb.interpolation;
        rb.interpolation = RigidbodyInterpolation2D.None;

        while (remainingOffset != Vector2.zero) {
            yield return wait;       

            Vector2 offsetPart = Vector3.zero;
            offsetPart.x = remainingOffset.x - Mathf.MoveTowards(remainingOffset.x, 0f, changeRate.x * Time.deltaTime);
            offsetPart.y = remainingOffset.y - Mathf.MoveTowards(remainingOffset.y, 0f, changeRate.y * Time.deltaTime);

            rb.transform.position += (Vector3)offsetPart;
            remainingOffset -= offsetPart;
        }

        //Restore Interpolation
        if (rb.interpolation != interpolation) {
            rb.interpolation = interpolation;
        }
    }

    private static BalanceData _globalBalanceData;

    public static BalanceData globalBalanceData { get => _globalBalanceData; set => _globalBalanceData = value; }
    private static AudioMixerGroup _defaultMusicMixer;

    public static AudioMixerGroup defaultMusicMixer {
        get { return _defaultMusicMixer; }
        set {
            _defaultMusicMixer = value;
        }
    }

    private static AudioMixerGroup _audioMusic;

    public static AudioMixerGroup audioMusic {
        get => _audioMusic;
        set => _audioMusic = value;
    }
    private static AudioMixerGroup _audioSFX;

    public static AudioMixerGroup audioSFX {
        get => _audioSFX;
        set => _audioSFX = value;
    }
    private static AudioMixerGroup _audioSubtitle;

    public static AudioMixerGroup audioSubtitle {
        get => _audioSubtitle;
        set => _audioSubtitle = value;
    }
    private static AudioMixerGroup _audioAmbience;

    public static AudioMixerGroup audioAmbience {
        get => _audioAmbience;
        set => _audioAmbience = value;
    }

    private static bool _isQuitting = false;

    public static bool isQuitting { get => _isQuitting; set => _isQuitting = value; }

    public static bool ShouldCancelOnValidate(UnityEngine.Object obj, GameObject go) {
        return false;

    }

    #region GlyphsManager

    #region SpriteId mapping

    public static Dictionary<string, int> XboxSpriteIdsMapping { get => _XboxSpriteIdsMapping; }
    static Dictionary<string, int> _XboxSpriteIdsMapping = new Dictionary<string, int> {
            { "D-PadUp" , 18 },
            { "D-PadDown" , 20 },
            { "D-PadLeft" , 21 },
            { "D-PadRight" , 19 },
            { "A" , 6 },
            { "X" , 8 },
            { "Y" , 9 },
            { "B" , 7 },
            { "LeftShoulder" , 10 },
            { "RightShoulder" , 11 },
            { "LeftTrigger" , 4 },
            { "RightTrigger" , 5 },
            { "LeftStickButton" , 22 },
            { "RightStickButton" , 23 },
            { "Back" , 12 },
            { "Start" , 13 },
        };

    public static Dictionary<string, int> PS4SpriteIdsMapping { get => _PS4SpriteIdsMapping; }
    static Dictionary<string, int> _PS4SpriteIdsMapping = new Dictionary<string, int> {
            { "D-PadUp" , 18 },
            { "D-PadDown" , 20 },
            { "D-PadLeft" , 21 },
            { "D-PadRight" , 19 },
            { "Cross" , 6 },
            { "Square" , 8 },
            { "Triangle" , 9 },
            { "Circle" , 7 },
            { "L1" , 10 },
            { "R1" , 11 },
            { "L2" , 4 },
            { "R2" , 5 },
            { "LeftStickButton" , 22 },
            { "RightStickButton" , 23 },
            { "Share" , 12 },
            { "Options" , 13 },
            { "TouchpadButton", 3 }
        };

    public static Dictionary<string, int> StadiaSpriteIdsMapping { get => _StadiaSpriteIdsMapping; }
    static Dictionary<string, int> _StadiaSpriteIdsMapping = new Dictionary<string, int> {
            { "DirectionPadUp" , 20 },
            { "DirectionPadDown" , 22 },
            { "DirectionPadLeft" , 23 },
            { "DirectionPadRight" , 21 },
            { "A" , 4 },
            { "X" , 6 },
            { "Y" , 7 },
            { "B" , 5 },
            { "R2" , 11 },
            { "R1" , 10 },
            { "L1" , 8 },
            { "L2" , 9 },
            { "LeftStick" , 24 },
            { "RightStick" , 25 },
            { "LeftStickDown" , 18 },
            { "RightStickDown" , 19 },
            { "LeftStickX" , 0 },
            { "LeftStickY" , 1 },
            { "RightStickX" , 2 },
            { "RightStickY" , 3 },
            { "Options" , 13 },
            { "Menu" , 14 },
            { "StadiaButton" , 17 },
            { "Assistant" , 15 },
            { "Capture" , 16 },
        };

    public static Dictionary<string, int> NintendoSpriteIdsMapping { get => _NintendoSpriteIdsMapping; }
    static Dictionary<string, int> _NintendoSpriteIdsMapping = new Dictionary<string, int> {
            { "ControlPadUp" , 1 },
            { "ControlPadDown" , 2 },
            { "ControlPadLeft" , 28 },
            { "ControlPadRight" , 3 },
            { "+ControlPadUp" , 1 },
            { "+ControlPadDown" , 2 },
            { "+ControlPadLeft" , 28 },
            { "+ControlPadRight" , 3 },
            { "A" , 5 },
            { "X" , 7 },
            { "Y" , 6 },
            { "B" , 4 },
            { "L" , 8 },
            { "R" , 9 },
            { "ZL" , 10 },
            { "ZR" , 11 },
            { "LeftStick" , 23 },
            { "RightStick" , 24 },
            { "LeftStickX" , 33 },
            { "LeftStickY" , 34 },
            { "RightStickX" , 32 },
            { "RightStickY" , 30 },
            { "Home" , 22 },
            { "CaptureButton" , 21 },
            { "+Button" , 19 },
            { "-Button" , 18 },
        };
    #endregion

    public static void ReplaceGlyphs(int playerId, TMP_Text textMeshPro, string text) {
        Rewired.Joystick joystick = ReInput.players.GetPlayer(playerId).controllers.joystickCount == 0 ? null : ReInput.players.GetPlayer(playerId).controllers.Joysticks[0];
        bool allTagsReplaced = false;

        while (!allTagsReplaced) {
            string keyCommandName = Regex.Match(text, @"\$([^$]*)\$").Groups[1].Value;

            if (!string.IsNullOrEmpty(keyCommandName)) {
                if (joystick != null && !GlyphsManager.IsPlayingWithKeyboard(playerId)) {
                    AxisRange axisRange = AxisRange.Full;

                    string[] splitButtonName = keyCommandName.Split('|');

                    if (splitButtonName.Length > 1) {
                        if (splitButtonName[1].StartsWith("+")) {
                            axisRange = AxisRange.Positive;
                        } else if (splitButtonName[1].StartsWith("-")) {
                            axisRange = AxisRange.Negative;
                        } 
                    }

                    InputType inputType = InputType.NONE;
                    Enum.TryParse(splitButtonName[0], out inputType);
                    GlyphsManager.Glyph glyph = GlyphsManager.GetGlyph(playerId, inputType, axisRange);
                    //---- handling when there is no axis range 
                    if (glyph == null) {
                        glyph = GlyphsManager.GetGlyph(playerId, inputType, axisRange, testAxisContribution: false, axisContribution: Pole.Positive);
                    }
                    if (glyph.spriteAsset == null && !string.IsNullOrEmpty(glyph.keyboardLetter)) {
                        text = text.Replace("$" + keyCommandName + "$", glyph.keyboardLetter);
                    } else {
                        textMeshPro.spriteAsset = glyph.spriteAsset;
                        if (glyph.spriteId != -1) {
                            text = text.Replace("$" + keyCommandName + "$", $"<sprite index=\"{glyph.spriteId}\">");
                        } else {
                            text = text.Replace("$" + keyCommandName + "$", $"<sprite name=\"{glyph.spriteName}\">");
                        }
                    }
                } else {
                    text = text.Replace("$" + keyCommandName + "$", GlyphsManager.GetKeyName(playerId, keyCommandName));
                }
            } else {
                allTagsReplaced = true;
            }
        }
        textMeshPro.text = text;
    }
    public static void ReplaceGlyphsForController(int playerId, TMP_Text textMeshPro, string text, Controller controller) {
        Joystick joystick = null;

        if (controller.identifier.controllerType == ControllerType.Joystick) {
            joystick = controller as Joystick;
        }

        bool allTagsReplaced = false;

        while (!allTagsReplaced) {
            string keyCommandName = Regex.Match(text, @"\$([^$]*)\$").Groups[1].Value;

            if (!string.IsNullOrEmpty(keyCommandName)) {
                if (joystick != null) {
                    AxisRange axisRange = AxisRange.Full;

                    string[] splitButtonName = keyCommandName.Split('|');

                    if (splitButtonName.Length > 1) {
                        if (splitButtonName[1].StartsWith("+")) {
                            axisRange = AxisRange.Positive;
                        } else if (splitButtonName[1].StartsWith("-")) {
                            axisRange = AxisRange.Negative;
                        }
                    }

                    InputType inputType = InputType.NONE;
                    Enum.TryParse(splitButtonName[0], out inputType);

                    GlyphsManager.Glyph glyph = GlyphsManager.GetGlyphForController(playerId, inputType, axisRange, controller);

                    if (glyph.spriteAsset == null && !string.IsNullOrEmpty(glyph.keyboardLetter)) {
                        text = text.Replace("$" + keyCommandName + "$", glyph.keyboardLetter);
                    } else {
                        textMeshPro.spriteAsset = glyph.spriteAsset;
                        if (glyph.spriteId != -1) {
                            text = text.Replace("$" + keyCommandName + "$", $"<sprite index=\"{glyph.spriteId}\">");
                        } else {
                            text = text.Replace("$" + keyCommandName + "$", $"<sprite name=\"{glyph.spriteName}\">");
                        }
                    }
                } else {
                    text = text.Replace("$" + keyCommandName + "$", GlyphsManager.GetKeyName(playerId, keyCommandName));
                }
            } else {
                allTagsReplaced = true;
            }
        }
        textMeshPro.text = text;
    }
    #endregion

    #region AnimationEvent Utils
    public static Dictionary<int, CachedSplitString> _cachedAnimationEventSplits = new Dictionary<int, CachedSplitString>();
    public static CachedSplitString GetAnimationEventSplit(ref string animationEvent) {
        int hash = animationEvent.GetHashCode();
		
        if (!_cachedAnimationEventSplits.ContainsKey(hash)) {
            CachedSplitString cachedSplitString = new CachedSplitString();
			
            cachedSplitString.splitAnimationEvents = animationEvent.Split(':');
            _cachedAnimationEventSplits.Add(hash, cachedSplitString);
        }
        return _cachedAnimationEventSplits[hash];
    }
	
    public static Dictionary<int, CachedSplitString> _cachedMultiEventSplit = new Dictionary<int, CachedSplitString>();
    public static CachedSplitString GetMultiEventSplit(ref string animationEvent) {
        int hash = animationEvent.GetHashCode();

        if (!_cachedMultiEventSplit.ContainsKey(hash)) {
            CachedSplitString cachedSplitString = new CachedSplitString();
            cachedSplitString.splitAnimationEvents = animationEvent.Split('|');
            _cachedMultiEventSplit.Add(hash, cachedSplitString);
        }
        return _cachedMultiEventSplit[hash];
    }
    #endregion

    public static string GetMoodSearchString(MoodState state) {
        switch (state) {
            case MoodState.MOOD_VERY_SAD:
                return "VerySad";
            case MoodState.MOOD_SAD:
                return "Sad";
            case MoodState.MOOD_CONTENT:
                return "Content";
            case MoodState.MOOD_HAPPY:
                return "Happy";
            case MoodState.MOOD_ECSTATIC:
                return "Ecstatic";
            default:
                return "";
        }
    }
    public static readonly Dictionary<string, string> MicrosoftAchievementNameToId = new Dictionary<string, string> {
        { AchievementId.ALL_COLLECTIONS_COMPLETED.ToString(), "1" },
        { AchievementId.ANY_SPIRIT_ECSTATIC.ToString(), "2" },
        { AchievementId.MULTIPLE_SPIRITS_ECSTATIC.ToString(), "3" },
        { AchievementId.ALL_SPIRITS_ECSTATIC.ToString(), "4" },
        { AchievementId.ALL_ABILITIES_ACQUIRED.ToString(), "5" },
        { AchievementId.ALL_BUILDINGS_ON_BOAT.ToString(), "6" },
        { AchievementId.ALL_SPIRITS_RELEASED.ToString(), "7" },
        { AchievementId.ALL_RECIPES_COOKED.ToString(), "8" },
        { AchievementId.FIRST_GUARDIAN_TOWER.ToString(), "9" },
        { AchievementId.SECOND_GUARDIAN_TOWER.ToString(), "10" },
        { AchievementId.THIRD_GUARDIAN_TOWER.ToString(), "11" },
        { AchievementId.STELLA_LAST_VOYAGE_DONE.ToString(), "12" },
        { AchievementId.ANY_MONKEY_QUEST_COMPLETED.ToString(), "13" },
        { AchievementId.TWELVE_MONKEY_QUEST_COMPLETED.ToString(), "14" },
        { AchievementId.FIFTY_MONKEY_QUEST_COMPLETED.ToString(), "15" },
        { AchievementId.ALL_DECORATIONS_DEER.ToString(), "16" },
        { AchievementId.ALL_DECORATIONS_FROG.ToString(), "17" },
        { AchievementId.ALL_DECORATIONS_SNAKE.ToString(), "18" },
        { AchievementId.ALL_DECORATIONS_HEDGEHOG.ToString(), "19" },
        { AchievementId.ALL_DECORATIONS_LYNX.ToString(), "20" },
        { AchievementId.ALL_DECORATIONS_BULL.ToString(), "21" },
        { AchievementId.ALL_DECORATIONS_OWL.ToString(), "22" },
        { AchievementId.ALL_DECORATIONS_MUSHROOM.ToString(), "23" },
        { AchievementId.ALL_DECORATIONS_BASILISK.ToString(), "24" },
        { AchievementId.ALL_DECORATIONS_DOG.ToString(), "25" },
        { AchievementId.GAVE_TOUR_GUIDE_TIP.ToString(), "26" },
        { AchievementId.HEARD_MANY_DAD_JOKES.ToString(), "27" },
        { AchievementId.USED_FAST_TRAVEL_MANY_TIMES.ToString(), "28" },
        { AchievementId.ALL_LIGHTHOUSES_LIT.ToString(), "29" },
        { AchievementId.ALL_SHEEP_COLLECTED.ToString(), "30" },
        { AchievementId.MANY_SHEEP_SHEARED.ToString(), "31" },
        { AchievementId.ALL_FIGURE_HEADS_PURCHASED.ToString(), "32" },
        { AchievementId.SIGNED_UP_FEEDORAMA.ToString(), "33" },
        { AchievementId.UNSUBSCRIBED_FEEDORAMA.ToString(), "34" },
        { AchievementId.STELLA_GAVE_DATING_ADVICE.ToString(), "35" },
        { AchievementId.STELLA_KEPT_CHEATING_LION.ToString(), "36" },
        { AchievementId.STELLA_TOLD_CHEATING_LION.ToString(), "37" },
        { AchievementId.MANY_ITEMS_BOUGHT.ToString(), "38" },
        { AchievementId.MANY_ITEMS_SOLD.ToString(), "39" },
    };

    public const string MICROSOFT_SCID = "00000000-0000-0000-0000-000000000000";
    public const uint MICROSOFT_TITLE_ID = 0u;
}
