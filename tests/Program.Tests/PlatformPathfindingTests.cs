using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Rewired;
using UnityEngine;
using Xunit;

// The platform's specifics chosen by the PlatformManager for save slots and the user, an NPC's A* pathfinder
// over the navigation graph that the NavigationGraph builds from the level's edge colliders, and the start's
// navigation: its pathfinding manager and the navigation map.
public class PlatformPathfindingTests
{
    /// <summary>
    /// Captured once, so when PlatformInfo later repoints Application.streamingAssetsPath, the
    /// localization file is still copied from the build's own folder.
    /// </summary>
    static readonly string StreamingAssets = Application.streamingAssetsPath;
    /// <summary>
    /// A property, so it re-reads persistentDataPath on every use.
    /// </summary>
    static string Saves => Application.persistentDataPath;

    public PlatformPathfindingTests()
    {
        // xUnit builds a new instance for each test, so every test starts from its own
        // NewRun.Start().
        NewRun.Start();
    }

    // A new game, whose main inventory reads the current save through the platform the PlatformManager picks.
    static void Start()
    {
        NewRun.StartGame();
        // One step, so the test begins on a frame the new game has already run.
        EngineHost.Step();
    }

    static SaveGame SaveSlot(int slot, float playedTime)
    {
        SaveManager saves = SaveManager.GetInstance();
        saves.LoadGameFile(slot);
        saves.CurrentSaveGame._realPlayedTime = playedTime;
        saves.SaveGame(slot);
        // The manager is reset between the save and the load, so the SaveGame returned is the one
        // LoadGameFile reads back, not the one just written.
        saves.ResetSaveManager();
        saves.LoadGameFile(slot);
        return saves.CurrentSaveGame;
    }

    [Fact]
    public void DrmFreePlatformSavesASlotAndLoadsItBack()
    {
        Start();
        SaveManager saves = SaveManager.GetInstance();
        saves.LoadUserInfo();
        saves.LoadGameFile(2);
        SaveGame saved = saves.CurrentSaveGame;
        saved._realPlayedTime = 42f;
        saved._currentLevel = "Harbour";
        saves.SaveGame(2);

        saves.ResetSaveManager();
        saves.LoadUserInfo();
        saves.LoadGameFile(2);

        // The slot number goes straight into the file name. For example, slot 2 is saved as
        // SF_SAVE_GAME2.sav under persistentDataPath.
        Assert.True(File.Exists(Path.Combine(Saves, "SF_SAVE_GAME2.sav")));
        Assert.NotSame(saved, saves.CurrentSaveGame);
        Assert.Equal(42f, saves.CurrentSaveGame._realPlayedTime);
        Assert.Equal("Harbour", saves.CurrentSaveGame._currentLevel);
        // Only slot 2 was saved, so the user info reports slot 2 and not slot 1.
        Assert.True(saves.GetUserInfoData.SaveGameExist(2));
        Assert.False(saves.GetUserInfoData.SaveGameExist(1));
    }

    // The player's streaming assets with the Platform.info file that names the store the build is for.
    static void PlatformInfo(string platform)
    {
        // The new streaming folder lives under the save path and holds only what this method puts
        // there.
        string streaming = Path.Combine(Saves, "StreamingAssets");
        Directory.CreateDirectory(Path.Combine(streaming, "Localization", "en"));
        // File.Copy without overwrite throws if the file already exists, so this can run only once
        // per persistent data folder.
        File.Copy(Path.Combine(StreamingAssets, "Localization", "en", "info.json"), Path.Combine(streaming, "Localization", "en", "info.json"));
        File.WriteAllText(Path.Combine(streaming, "Platform.info"), platform + "\n");
        // Repointed last, after both files exist. Every later read of streamingAssetsPath sees
        // this folder; the StreamingAssets field does not.
        Application.streamingAssetsPath = streaming;
    }

    [Fact]
    public void SteamWithoutItsServiceRunningFallsBackToNoSignedInUserButStillSaves()
    {
        // The platform file is written before Start, because the platform is picked while the game
        // starts.
        PlatformInfo("STEAM");
        Start();

        var signedIn = new GameObject("SignedIn");
        var signedOut = new GameObject("SignedOut");
        var toggle = new GameObject("ToggleWhenUserActive");
        // The object stays inactive until both targets are set, so the component enables with its
        // references already in place.
        toggle.SetActive(false);
        toggle.AddComponent<ToggleWhenUserActive>()._enableIfActive = signedIn;
        toggle.GetComponent<ToggleWhenUserActive>()._enableIfInactive = signedOut;
        toggle.SetActive(true);

        // No user is signed in, so only the "inactive" object is switched on.
        Assert.False(signedIn.activeSelf);
        Assert.True(signedOut.activeSelf);
        // Saving and reloading a slot still works with no user signed in.
        Assert.Equal(7f, SaveSlot(1, 7f)._realPlayedTime);
    }

    // An agent standing on one edge collider and heading for a point on another, as an NPC projects itself
    // and its target onto the graph.
    class Walker : BasePathfinder.IAgent
    {
        public Vector3 position, destination;
        public Collider2D on, target;

        static NavigationGraph Graph => GameUtil.PathfinderManager.globalNavigationGraph;

        public Vector3 CurrentPositionOnGraph() => position;
        public Vector3 CurrentDestinationOnGraph() => destination;
        public NavigationGraph.Surface CurrentSurface() => Graph.GetSurfaceFromCollider(on);
        public NavigationGraph.Surface CurrentDestinationSurface() => Graph.GetSurfaceFromCollider(target);
        public IFilterer<NavigationGraph.SurfaceConnection> SurfaceConnectionFilter() => null;
    }

    static EdgeCollider2D Edge(string name, Vector2 from, Vector2 to)
    {
        // This layer matches the navigationLayer that Level gives the graph.
        var go = new GameObject(name) { layer = (int)LayerType.NAVIGATION };
        var edge = go.AddComponent<EdgeCollider2D>();
        edge.points = new[] { from, to };
        return edge;
    }

    // A ground, a ramp up to a ledge, and an island that nothing joins; the level's PathfinderManager holds the
    // graph, and an NPC its A* pathfinder.
    static AStarPathfinder Level(out EdgeCollider2D ground, out EdgeCollider2D ramp, out EdgeCollider2D ledge, out EdgeCollider2D island)
    {
        // Ground, ramp and ledge meet at shared endpoints, (10,0) and (15,3). The island, from
        // (40,0) to (50,0), shares an endpoint with none of them.
        ground = Edge("Ground", new Vector2(0f, 0f), new Vector2(10f, 0f));
        ramp = Edge("Ramp", new Vector2(10f, 0f), new Vector2(15f, 3f));
        ledge = Edge("Ledge", new Vector2(15f, 3f), new Vector2(25f, 3f));
        island = Edge("Island", new Vector2(40f, 0f), new Vector2(50f, 0f));

        var pathfinding = new GameObject("Pathfinding");
        // The graph's parameters are set while its object is inactive, so it is built with them
        // when the object is activated.
        pathfinding.SetActive(false);
        var graph = pathfinding.AddComponent<NavigationGraph>();
        graph._parameters.navigationLayer = LayerType.NAVIGATION;
        graph._parameters.physicalOverlapThreshold = 0.1f;
        pathfinding.AddComponent<PathfinderManager>().globalNavigationGraph = graph;
        pathfinding.SetActive(true);

        var npc = new GameObject("Npc");
        AStarPathfinder pathfinder = npc.AddComponent<AStarPathfinder>();
        // One step lets the graph and the pathfinder initialise before a search starts.
        EngineHost.Step();
        return pathfinder;
    }

    [Fact]
    public void NpcPathfinderFindsItsWayFromTheGroundUpTheRampToTheLedge()
    {
        AStarPathfinder pathfinder = Level(out EdgeCollider2D ground, out EdgeCollider2D ramp, out EdgeCollider2D ledge, out _);
        var walker = new Walker { position = new Vector3(2f, 0f), on = ground, destination = new Vector3(20f, 3f), target = ledge };

        pathfinder.StartPathfinding(walker);
        // Five steps give the search time to finish; the next assert checks that it has stopped
        // searching.
        EngineHost.Step(5);

        Assert.False(pathfinder.searching);
        BasePathfinder.Path path = pathfinder.currentPath;
        Assert.Same(ground, path.first.surface.collider);
        Assert.Same(ledge, path.last.surface.collider);
        Assert.Equal(new Vector3(20f, 3f), path.last.position);
        // Distinct keeps the first-seen order of the waypoints' surfaces, so this checks the route
        // ground, ramp, ledge in that order.
        Assert.Equal(new Collider2D[] { ground, ramp, ledge }, path.Select(w => (Collider2D)w.surface.collider).Distinct());
    }

    [Fact]
    public void NpcPathfinderReportsNoPathToASurfaceNothingJoins()
    {
        AStarPathfinder pathfinder = Level(out EdgeCollider2D ground, out _, out _, out EdgeCollider2D island);
        var walker = new Walker { position = new Vector3(2f, 0f), on = ground, destination = new Vector3(45f, 0f), target = island };
        bool recomputed = false;
        pathfinder.PathRecomputed += () => recomputed = true;

        pathfinder.StartPathfinding(walker);
        EngineHost.Step(5);

        // PathRecomputed fires even when the search ends with no path.
        Assert.True(recomputed);
        Assert.False(pathfinder.searching);
        Assert.Null(pathfinder.currentPath);
    }

    // The map's projector as a level holds it: interacting turns its switch on, whose object raises the flag that
    // shows the navigation map; the map's closing ends the interaction. Opened again, a destination right of the boat
    // confirmed: the boat sails there, stops and the save holds its position. Then a bridge the level shows updates the
    // pathfinding and joins the navigation graph.
    [Fact]
    public void PlayerOpensTheNavigationMapAtTheProjectorSailsToAConfirmedDestinationAndAShownBridgeJoinsTheGraph()
    {
        NewRun.StartGame();
        var projector = new GameObject("Projector") { layer = (int)LayerType.INTERACTABLE };
        // The projector stays inactive until its switch, target and interaction are wired up.
        projector.SetActive(false);
        projector.transform.position = new Vector3(0f, 2f, 0f);
        projector.AddComponent<BoxCollider2D>().isTrigger = true;
        var shown = new GameObject("MapShown");
        shown.transform.SetParent(projector.transform);
        shown.AddComponent<TempFlagWhenEnabled>()._flag.flag = GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP;
        var response = projector.AddComponent<NavMapInteractionResponse>();
        response._targetSwitch = projector.AddComponent<BaseSwitch>();
        response._targetSwitch._enableWhenActive = new[] { shown };
        response._toggleMode = ToggleSwitchInteractionResponse.ToggleMode.ON_OFF;
        response._toggleOnInteractionEnd = true;
        response._target = projector.AddComponent<LastInteractingCharacterTarget>();
        response._target._interactionResponse = response;
        projector.AddComponent<InputInteraction>();
        projector.SetActive(true);
        EngineHost.Run(0.3f);
        NavMap map = GameUtil.NavSystem._navMap;

        ReInput.Host.SetButton(0, (int)InputType.INTERACT, true);
        EngineHost.Run(1f);
        Assert.Equal(1f, map._canvasGroup.alpha);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(0.5f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        // Holding right for 0.5 s moves the cursor right of the map's centre.
        Assert.True(map._cursor.transform.localPosition.x > 0.5f);

        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, true);
        EngineHost.Run(1f);
        Assert.Equal(0f, map._canvasGroup.alpha);
        Assert.False(response.running);
        // Both buttons are released and a frame passes, so the next INTERACT press is a new press
        // rather than one still held.
        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, false);
        ReInput.Host.SetButton(0, (int)InputType.INTERACT, false);
        EngineHost.Step();
        ReInput.Host.SetButton(0, (int)InputType.INTERACT, true);
        EngineHost.Run(1f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(0.5f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        Vector2 destination = map._cursor.transform.localPosition;
        ReInput.Host.SetButton(0, (int)InputType.UI_SUBMIT, true);
        EngineHost.Run(2f);
        Assert.True(destination.x > 6f);
        Assert.Equal(destination, GameUtil.NavSystem.boatPosition);
        // Within the 2 s the boat has reached the destination and navigation has ended.
        Assert.False(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_BOAT_NAVIGATING));
        // _boatPosition is non-public, so it is read through reflection.
        Assert.Equal(destination, typeof(SaveGame).GetField("_boatPosition", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SaveManager.GetInstance().CurrentSaveGame));

        var bridge = new GameObject("Bridge");
        // The bridge stays inactive until the deck is parented, so UpdatePathfindingOnEnable runs
        // with the deck already under it.
        bridge.SetActive(false);
        EdgeCollider2D deck = Edge("Deck", new Vector2(0f, 2f), new Vector2(6f, 2f));
        deck.transform.SetParent(bridge.transform);
        bridge.AddComponent<UpdatePathfindingOnEnable>();
        bridge.SetActive(true);
        EngineHost.Step();
        Assert.NotNull(GameUtil.PathfinderManager.globalNavigationGraph.GetSurfaceFromCollider(deck));
    }

    // The Epic Games Store build: the PlatformManager finds the store's component and starts its platform, and the boot
    // waits for the store's sign-in, which fails, its persistent auth and then the account portal's.
    [Fact]
    public void EpicBuildStartsItsPlatformAndWaitsAtTheBootWithNoUserSignedIn()
    {
        var errors = new System.Collections.Generic.List<string>();
        // Every entry except plain Log is collected, so warnings count too.
        Action<string, LogType> logged = (message, type) => { if (type != LogType.Log) errors.Add(message); };
        EngineHost.Logged += logged;
        PlatformInfo("EPIC");
        Program.LoadFirstScene();
        EngineHost.Run(2f);
        // The handler is removed before the asserts, so a failing assert cannot leave it attached.
        EngineHost.Logged -= logged;

        // The persistent auth fails first, then the auth token.
        Assert.Equal("Failed to obtain persistent auth with code: NotConfigured", errors[0]);
        Assert.Equal("Fail to retrieve auth token with code: NotConfigured", errors[1]);
        Assert.Equal(Program.FirstScene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // PlatformManager is looked up by name in SaveManager's assembly, and its static Instance
        // is read with a null target.
        Type platform = typeof(SaveManager).Assembly.GetType("PlatformManager");
        Assert.False((bool)platform.GetMethod("HasActiveUser").Invoke(platform.GetProperty("Instance").GetValue(null), null));
    }

    // Stella stands on a one-way platform that a JumpNode joins to the floor below: the cat, an NPC the game's
    // pathfinding moves, walks to the node, jumps from it up through the platform and lands on it by her.
    [Fact]
    public void CatFollowsStellaByJumpingFromAJumpNodeUpThroughAOneWayPlatform()
    {
        NewRun.StartGame();
        var node = new GameObject("JumpNode");
        node.SetActive(false);
        var jump = node.AddComponent<JumpNode>();
        jump.jumpStartLocation = new GameObject("Start").transform;
        jump.jumpStartLocation.position = new Vector3(0f, 1.4f, 0f); // just above the floor
        jump.jumpGoalLocation = new GameObject("Goal").transform;
        jump.jumpGoalLocation.position = new Vector3(0f, 3.4f, 0f); // just above the platform
        jump.jumpInputDirection = Vector2.up;
        node.SetActive(true);
        // The platform, at y 3.1, lies between the jump's start (1.4) and its goal (3.4).
        CharacterTests.OneWayPlatform(new Vector3(1f, 3.1f, 0f));
        GameUtil.PlayerCharacter.transform.position = new Vector3(2.5f, 4f, 0f);
        Transform cat = GameUtil.CatCharacter.transform;

        EngineHost.Run(4f);

        // Precision 1 rounds both values to one decimal, so the cat must end up between about 3.95
        // and 4.05, at Stella's height. x must stay between 1 and 2.5, not past her.
        Assert.Equal(4f, cat.position.y, 1);
        Assert.InRange(cat.position.x, 1f, 2.5f);
    }
}
