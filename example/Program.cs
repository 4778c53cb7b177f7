// The start: does the Unity player's part and no more. It loads the first scene, built here in code as
// Unity would load it from the scene file (scenes themselves are not written), then steps the frame
// loop for the number of frames given on the command line and lets the scripts log what they do.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

public static class Program
{
    public const string FirstScene = "Boot";

    // The game's persistent managers, in the order of the first scene's PersistentObjectSpawnManagers.
    public static readonly Type[] PersistentManagers =
    {
        typeof(GameFlagManager),
        typeof(SpiritsStateManager),
        typeof(LevelTransitioner),
        typeof(GameEventManager),
        typeof(UpdateManager),
        typeof(TimeSliceManager),
        typeof(MainThreadDispatcherManager),
        typeof(SeenObjectsManager),
        typeof(GameStatsRecorder),
        typeof(ScheduleManager),
        typeof(CurrencyManager),
        typeof(AttentionManager),
        typeof(CylevoActivityLog),
        typeof(PinnedBuildingQuestManager),
        typeof(MusicManager),
        typeof(VoiceoverManager),
        typeof(QuestManager),
        typeof(BoatManager),
        typeof(DataManager),
        typeof(KnowledgeManager),
        typeof(ControllersManager),
        typeof(GlyphsManager),
        typeof(VibrationManager),
        typeof(CollectionsManager),
        typeof(DocumentManager),
        typeof(DailyQuestManager),
        typeof(SpawnPointsManager),
        typeof(PathfinderManager),
        typeof(NavSystem),
        typeof(ParallaxManager),
        typeof(BoatMovementManager),
        typeof(BoatStopperManager),
        typeof(DynamicHintSystem),
        typeof(ZoneTextManager),
        typeof(ScreenshakeManager),
        typeof(FontManager),
        typeof(ConversationDatabase),
        typeof(CylevoTextParser),
        typeof(SheepManager),
        typeof(SpiritLoader),
        typeof(SceImeDialogManager),
        typeof(OutfitModifier),
    };

    // The game's balance data: an entry for each value GameConst reads (gravity in units/s², speeds in characters/s, times in s).
    static readonly (string id, float value)[] Balance =
    {
        ("WorldGravity", 30f), ("ConversationSpeed", 40f), ("FastConversationSpeed", 120f), ("IndependentConversationSpeed", 30f),
        ("IntroConversationSpeed", 20f), ("PlantDryTime", 120f), ("PlantDryGrowthMultiplier", 0.5f), ("PlantRainMaxDryness", 0.5f),
        ("ConversationSoundTimeCooldown", 0.08f), ("ConversationSoundLineCooldown", 3f), ("ConversationShakeAmplitudeX", 0.05f),
        ("ConversationShakeAmplitudeY", 0.05f), ("ConversationShakeSpeedMin", 1f), ("ConversationShakeSpeedMax", 3f),
        ("ConversationShakeAngleMin", 2f), ("ConversationShakeAngleMax", 5f),
    };

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 && int.TryParse(args[0], out int n) ? n : 600;
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"Scene '{scene.name}' loaded.");
        LoadFirstScene();
        EngineHost.Step(frames);
        bool menu = PauseScreen.GetInstance() != null && PauseScreen.GetInstance()._mainMenu.activeInHierarchy;
        Console.WriteLine($"Ran {frames} frames ({Time.time:0.00} s of game time) in scene '{SceneManager.GetActiveScene().name}'{(menu ? ", the main menu shown" : "")}.");
        return 0;
    }

    // Registers the scenes and loads the first one. Boot holds the persistent objects (the game's own
    // PersistentObjectSpawnManagers, whose _managers are the persistent managers' prefabs, the characters,
    // the camera rig and the main inventory) and the PlatformManager, which, once the platform is ready,
    // enables the loading of the options and saves, then the level change to the start menu.
    public static void LoadFirstScene()
    {
        // The project's 2D physics settings: no engine gravity (the game's scripts apply their own); in the layer
        // collision matrix, the players pass through each other (one teleports onto the other) and through the
        // NPCs, which pass through each other, the environment (the characters' ground checks) and the navigation
        // edges (the pathfinding graph's lines, only queried) leave the characters out, and tall objects collide
        // only with each other.
        Physics2D.gravity = Vector2.zero;
        Physics2D.IgnoreLayerCollision((int)LayerType.PLAYER, (int)LayerType.PLAYER);
        Physics2D.IgnoreLayerCollision((int)LayerType.COLLIDE_ENVIRONMENT, (int)LayerType.PLAYER);
        Physics2D.IgnoreLayerCollision((int)LayerType.COLLIDE_ENVIRONMENT, (int)LayerType.NPC);
        Physics2D.IgnoreLayerCollision((int)LayerType.PLAYER, (int)LayerType.NPC);
        Physics2D.IgnoreLayerCollision((int)LayerType.NPC, (int)LayerType.NPC);
        Physics2D.IgnoreLayerCollision((int)LayerType.NAVIGATION, (int)LayerType.PLAYER);
        Physics2D.IgnoreLayerCollision((int)LayerType.NAVIGATION, (int)LayerType.NPC);
        for (int layer = 0; layer < (int)LayerType.TALL_OBJECTS; layer++)
        {
            Physics2D.IgnoreLayerCollision((int)LayerType.TALL_OBJECTS, layer);
        }
        SceneManager.RegisterScene(FirstScene, BuildFirstScene);
        SceneManager.RegisterScene(GameLevel.START_MENU, Levels.BuildStartMenu);
        SceneManager.RegisterScene(Levels.FirstLevel, Levels.BuildFirstLevel);
        SceneManager.LoadScene(FirstScene);
    }

    static void BuildFirstScene()
    {
        // The audio mixer's groups and the balance data, which the scene's setup hands to GameUtil.
        GameUtil.audioMusic = new UnityEngine.Audio.AudioMixerGroup();
        GameUtil.audioSFX = new UnityEngine.Audio.AudioMixerGroup();
        GameUtil.audioAmbience = new UnityEngine.Audio.AudioMixerGroup();
        GameUtil.audioSubtitle = new UnityEngine.Audio.AudioMixerGroup();
        GameUtil.globalBalanceData = ScriptableObject.CreateInstance<BalanceData>();
        foreach ((string id, float value) in Balance)
        {
            GameUtil.globalBalanceData._data.Add(new BalanceData.BalanceElement { id = id, value = value });
        }
        var platform = new GameObject("PlatformManager");
        platform.SetActive(false);
        var loader = new GameObject("LoadOnStart");
        loader.SetActive(false);
        Type platformManager = typeof(GameUtil).Assembly.GetType("PlatformManager"); // internal to the game's assembly
        platformManager.GetField("_enableWhenReady").SetValue(platform.AddComponent(platformManager), loader);
        platform.AddComponent<EpicGamesStoreComponent>(); // the Epic Games Store build's settings (its ids are not in the scripts)
        var loadStartMenu = new GameObject("LoadStartMenu");
        loadStartMenu.SetActive(false);
        loadStartMenu.transform.SetParent(loader.transform, false);
        loadStartMenu.AddComponent<LoadLevel>()._levelToLoad = Levels.Scene(GameLevel.START_MENU);
        var loading = loader.AddComponent<ComplexLoadOnStart>();
        loading._loadOnAwake = false; // loads once the scene's objects have all woken
        loading._enableWhenLoadingDone = loadStartMenu;

        var managers = new GameObject[PersistentManagers.Length];
        for (int i = 0; i < managers.Length; i++)
        {
            managers[i] = EngineHost.CreatePrefab(PersistentManagers[i].Name);
            LinkAssets(managers[i].AddComponent(PersistentManagers[i]));
        }
        foreach ((Type manager, string tag) in new[] { (typeof(MusicManager), "MusicManager"), (typeof(CurrencyManager), "CurrencyManager"), (typeof(OutfitModifier), "OutfitModifierManager") })
        {
            managers[Array.IndexOf(PersistentManagers, manager)].tag = tag;
        }
        LinkNavigation(managers);
        // Boot's level settings: NavSystem loads its map over the current level and reads it on leaving it.
        new GameObject("LevelSettings", typeof(LevelSettings));
        // The activity log's message prefabs.
        var log = managers[Array.IndexOf(PersistentManagers, typeof(CylevoActivityLog))].GetComponent<CylevoActivityLog>();
        log._itemCollectMessagePrefab = EngineHost.CreatePrefab("ItemCollectMessage").AddComponent<ItemCollectActivityMessage>();
        log._questStatusMessagePrefab = EngineHost.CreatePrefab("QuestStatusMessage").AddComponent<QuestStatusActivityMessage>();
        log._glimCollectMessagePrefab = EngineHost.CreatePrefab("GlimCollectMessage").AddComponent<GlimCollectActivityMessage>();
        log._debugMessagePrefab = EngineHost.CreatePrefab("DebugMessage").AddComponent<ActivityLogMessage>();
        EngineHost.CreatePrefab("Text").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(log._debugMessagePrefab.transform, false);
        log._itemCollectMessagePrefab._itemNameText = MessageText(log._itemCollectMessagePrefab, "ItemName");
        log._itemCollectMessagePrefab._countText = MessageText(log._itemCollectMessagePrefab, "Count");
        log._glimCollectMessagePrefab._quantityText = MessageText(log._glimCollectMessagePrefab, "Quantity");
        var spawner = new GameObject("PersistentObjectSpawnManagers");
        spawner.SetActive(false);
        spawner.AddComponent<PersistentObjectSpawnManagers>()._managers = managers;

        // The camera rig: the CameraController and the AudioListener, the main camera under them with its
        // vignette and LUT layers, the LUT and light cameras and the water's shader data.
        var rig = new GameObject("CameraRig");
        rig.SetActive(false);
        rig.AddComponent<PersistentObject>();
        rig.AddComponent<CameraController>();
        rig.AddComponent<AudioListener>();
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(tk2dCamera), typeof(VignetteAndChromaticAberration)) { tag = "MainCamera" };
        camera.transform.SetParent(rig.transform, false);
        rig.transform.position = new Vector3(0f, 0f, -10f);
        camera.AddComponent<CameraVignetteManager>();
        var layers = camera.AddComponent<CameraLutLayerManager>();
        layers._lutCamera = new GameObject("LutCamera", typeof(Camera)).GetComponent<Camera>();
        layers._lightCamera = new GameObject("LightCamera", typeof(Camera)).GetComponent<Camera>();
        layers._lutCamera.transform.SetParent(camera.transform, false);
        layers._lightCamera.transform.SetParent(camera.transform, false);
        layers._waterShaderDataManager = camera.AddComponent<WaterShaderDataManager>();
        layers._altBlitMaterial = new Material(Shader.Find("Hidden/BlitCopy"));
        // Beside the main camera: the UI, build mode and grid cameras the game finds by their tags.
        new GameObject("UICamera", typeof(Camera), typeof(tk2dCamera)) { tag = "UICamera" }.transform.SetParent(rig.transform, false);
        new GameObject("BuildModeCamera", typeof(Camera), typeof(tk2dCamera)) { tag = "BuildModeCamera" }.transform.SetParent(rig.transform, false);
        new GameObject("GridCamera", typeof(Camera)) { tag = "GridCamera" }.transform.SetParent(rig.transform, false);
        var inventory = new GameObject("MainInventory") { tag = "MainInventory" };
        inventory.SetActive(false);
        inventory.AddComponent<PersistentObject>();
        var mainInventory = inventory.AddComponent<MainInventory>();
        LinkAssets(mainInventory);
        // The main inventory's data: the player's whole stock, which the game never finds full (its all-items cheat holds
        // every kind of item in it), room for 999 kinds.
        mainInventory._setPropertiesFromData = true;
        mainInventory._inventoryData.capacity = 999;
        // The global sound managers the pickups ("Chest") and the map ("Map") play on.
        var sounds = new GameObject("GlobalAudio");
        sounds.SetActive(false);
        sounds.AddComponent<PersistentObject>();
        foreach (string key in new[] { "Chest", "Map" })
        {
            var audio = sounds.AddComponent<AudioManager>();
            LinkAssets(audio);
            audio._isGlobal = true;
            audio._globalAccessKey = key;
        }
        (GameObject player, GameObject cat) = Characters.Build();
        EngineHost.ActivateTogether(platform, spawner, rig, inventory, sounds, player, cat);
    }

    // A text child of an activity log message prefab.
    static TMPro.TextMeshProUGUI MessageText(Component message, string name)
    {
        var text = EngineHost.CreatePrefab(name).AddComponent<TMPro.TextMeshProUGUI>();
        text.transform.SetParent(message.transform, false);
        return text;
    }

    // The PathfinderManager prefab's pathfinders and its navigation graph over the levels' NAVIGATION edges; the
    // NavSystem prefab's map scene, which it loads over each level.
    static void LinkNavigation(GameObject[] managers)
    {
        var pathfinding = managers[Array.IndexOf(PersistentManagers, typeof(PathfinderManager))].GetComponent<PathfinderManager>();
        foreach (string name in new[] { "_pathfinder", "_flyingPathfinder", "_jumpingPathfinder" })
        {
            FieldInfo field = typeof(PathfinderManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(pathfinding, pathfinding.gameObject.AddComponent(field.FieldType));
        }
        pathfinding.globalNavigationGraph = pathfinding.gameObject.AddComponent<NavigationGraph>();
        pathfinding.globalNavigationGraph._parameters.navigationLayer = LayerType.NAVIGATION;
        pathfinding.globalNavigationGraph._parameters.physicalOverlapThreshold = 0.1f;
        managers[Array.IndexOf(PersistentManagers, typeof(NavSystem))].GetComponent<NavSystem>()._mapScene = Levels.Scene("Scenes/" + NavigationMap.Name);
        SceneManager.RegisterScene(NavigationMap.Name, NavigationMap.Build);
    }

    // The data assets that a scene's objects point at are not written here: each asset field gets an
    // empty asset of its type, as a scene whose assets hold no entries yet.
    public static void LinkAssets(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
            if (serialized && typeof(ScriptableObject).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract && field.GetValue(component) == null)
            {
                field.SetValue(component, ScriptableObject.CreateInstance(field.FieldType));
            }
        }
    }
}
