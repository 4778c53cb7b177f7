/*
 * Tests for boat building, upgrades and map travel that run against a hosted engine: each test
 * builds its scene objects by hand, fakes player input through ReInput.Host and advances time with
 * EngineHost.Step and Run before asserting on managers and save data. Helpers create GameObjects
 * inactive, fill the serialized fields and only then activate them, so components wake up with
 * their references already set. EnterBuildMode sets up a new game and opens build mode at a
 * station. PlaceHouse must come after it, because it places the registered house through the open
 * build menu. Press and MoveRight hold a button or axis for a fixed number of frames.
 */
using System.Collections.Generic;
using System.Reflection;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BoatTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for every test, so NewRun.Start runs again before
    /// each test.
    /// </summary>
    public BoatTests()
    {
        NewRun.Start();
    }

    /// <summary>
    /// Returns a building asset named after its scene, with the scene path under
    /// Assets/Scenes/Boat, a glim cost and a single item stack as its requirement. For example,
    /// Building("House", 30, wood, 2) gives the path "Assets/Scenes/Boat/House", a cost of 30 glims
    /// and two wood.
    /// </summary>
    static BoatBuildingData Building(string scene, int glim, ItemData item, int quantity)
    {
        var data = ScriptableObject.CreateInstance<BoatBuildingData>();
        data.name = scene;
        // GetUninitializedObject creates the SceneField without running any constructor, so all
        // its fields keep default values until Set writes the path on the next line.
        data.scene = (SceneField)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(SceneField));
        Set(data.scene, "path", "Assets/Scenes/Boat/" + scene);
        data._glimCost = glim;
        // The explicit type argument makes the lookup run on BoatComponentData rather than on the
        // runtime type, because reflection's GetField does not return private fields declared on a
        // base class.
        Set<BoatComponentData>(data, "_itemsRequirement", new List<ItemStack> { new ItemStack(item, quantity) });
        return data;
    }

    // A serialized field the inspector sets.
    static void Set<T>(T target, string field, object value)
    {
        // GetField returns null when no non-public instance field with that name exists on T, so a
        // misspelled name fails here with a NullReferenceException.
        typeof(T).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    /// <summary>
    /// Adds a new GameObject that carries a single T and returns that T. With no parent, the object
    /// stays at the scene root.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        return go.AddComponent<T>();
    }

    // The building's own scene, as BuildModeDisplay loads it additively: a 2x2 house on the build grid.
    static void BuildHouseScene()
    {
        var go = new GameObject("House");
        // Unity defers Awake and OnEnable for components on an inactive object, so BoatBuilding
        // only starts at the final SetActive, after its grid, part and holders are assigned.
        go.SetActive(false);
        var house = go.AddComponent<BoatBuilding>();
        house._gridCellSize = new BalanceDataProperty(1f);
        var part = Make<BoatStructurePart>("Part", go.transform);
        // With a size of 2 and an offset of (1, 1), the box spans local (0, 0) to (2, 2). The
        // house therefore covers two cells each way on a 1-unit grid, with its pivot at the
        // bottom-left corner.
        part._boundingBox = part.gameObject.AddComponent<BoxCollider2D>();
        part._boundingBox.size = new Vector2(2f, 2f);
        part._boundingBox.offset = new Vector2(1f, 1f);
        house._structureParts.Add(part);
        // The inner and outer holders become children of the house, so they load and unload with
        // its scene.
        house._internalHolder = new GameObject("Inside").transform;
        house._internalHolder.SetParent(go.transform);
        house._externalHolder = new GameObject("Outside").transform;
        house._externalHolder.SetParent(go.transform);
        go.SetActive(true);
    }

    /// <summary>
    /// Builds the boat's constructible area and a BuildModeActivity with every serialized reference
    /// filled in. The area runs from BotLeft, left at the origin, to TopRight at (10, 6), which
    /// makes it 10 by 6 units.
    /// </summary>
    static BuildModeActivity BuildModeScene(int boats = 0)
    {
        var boat = new GameObject("Boat");
        boat.SetActive(false);
        var hull = boat.AddComponent<Boat>();
        hull._constructibleBotLeft = new GameObject("BotLeft");
        hull._constructibleTopRight = new GameObject("TopRight");
        hull._constructibleTopRight.transform.position = new Vector3(10f, 6f, 0f);
        boat.SetActive(true);

        // The menu display is created as a prefab template. It has one tab with an empty list of
        // components, plus holders and text fields for the selected element.
        var display = EngineHost.CreatePrefab("BuildModeDisplay").AddComponent<BuildModeDisplay>();
        display._tabsInfo.Add(new TabInfo { _data = new List<BoatComponentData>() });
        display._tabsHolder = Make<RectTransform>("Tabs", display.transform);
        display._elementsHolder = Make<RectTransform>("Elements", display.transform);
        display._elementsHolder.gameObject.AddComponent<GridLayoutGroup>();
        display._requirementsHolder = Make<RectTransform>("Requirements", display.transform);
        display._requirementsUniqueText = new GameObject("Unique");
        display._requirementsUniqueText.transform.SetParent(display.transform);
        display._glimIcon = new GameObject("Glim");
        display._glimIcon.transform.SetParent(display.transform);
        display._glimCostText = Make<TextMeshProUGUI>("Cost", display.transform);
        display._elementName = Make<TextMeshProUGUI>("Name", display.transform);
        display._elementDescription = Make<TextMeshProUGUI>("Description", display.transform);
        display._gridScrollRect = Make<SnapScrollRect>("Scroll", display.transform);
        display._promptsController = Make<InputPromptControllerPiece>("Prompts", display.transform);

        // The activity stays inactive until every field below is assigned, for the same reason as
        // the boat and the house.
        var go = new GameObject("BuildMode");
        go.SetActive(false);
        var activity = go.AddComponent<BuildModeActivity>();
        activity._buildSmoke = Make<ParticleSystem>("Smoke");
        activity._newBuildSmoke = Make<ParticleSystem>("NewSmoke");
        activity._improveSmoke = Make<ParticleSystem>("ImproveSmoke");
        activity._displayTemplate = display;
        activity._customizationDisplayTemplate = EngineHost.CreatePrefab("Customize").AddComponent<StructureCustomizationDisplay>();
        // When boats is 0, a bare UIFocusPiece is the upgrade template. Otherwise UpgradeScreen
        // builds a real shrine display with one track piece per boat.
        activity._upgradeDisplayTemplate = boats == 0 ? EngineHost.CreatePrefab("Upgrade").AddComponent<UIFocusPiece>() : UpgradeScreen(boats);
        activity._destroyBuildingDisplayTemplate = EngineHost.CreatePrefab("Destroy").AddComponent<ConfirmDestroyBuildingDisplay>();
        activity._buildingNameDisplay = Make<SimpleTextDisplay>("BuildingName");
        activity._photoMode = Make<PhotoModeController>("PhotoMode");
        activity._photoModeCameraBounds = Make<CameraBounds>("PhotoBounds").gameObject;
        activity._quad = new GameObject("Quad");
        activity._buildModeMaterial = new Material(Shader.Find("Sprites/Default"));
        activity._accept = InputType.ACTION_ACCEPT;
        activity._cancel = InputType.ACTION_CANCEL;
        activity._delete = InputType.CONTEXTUAL_ACTION;
        // A cell size of 1 matches the house's _gridCellSize, so the house's 2-unit box fills
        // exactly two cells of the build grid.
        activity._cellSize = new BalanceDataProperty(1f);
        activity._buildPointerSpeed = new BalanceDataProperty(10f);
        activity._buildPointerMaxRange = new BalanceDataProperty(10f);
        activity._buildPointer = new GameObject("Pointer");
        activity._buildPointerSprite = activity._buildPointer.AddComponent<SpriteRenderer>();
        activity._buildPosition = new GameObject("BuildPosition");
        activity._buildGrid = new GameObject("Grid");
        activity._showGridSequence = new GameObject("ShowGrid");
        activity._hideGridSequence = new GameObject("HideGrid");
        activity._cursorCameraBounds = new GameObject("CursorBounds");
        activity._placingCameraBounds = new GameObject("PlacingBounds");
        activity._customizeCameraBounds = Make<CameraBounds>("CustomizeBounds");
        activity._promptController = Make<InputPromptControllerPiece>("Prompts");
        activity._editPrompts = new GameObject("EditPrompts");
        activity._buildingSelectedPrompts = new GameObject("SelectedPrompts");
        activity._photoModePrompts = new GameObject("PhotoPrompts");
        activity._buildShake = Make<ScreenShake>("Shake");
        go.SetActive(true);
        return activity;
    }

    // A new game, its boat manager (with the boats it upgrades to, if any) and the house known to the data manager, in
    // build mode on the boat: the player pressed INTERACT at the boat's build station.
    static BuildModeActivity EnterBuildMode(BoatBuildingData house, out BoatManager boatManager, params BoatData[] boats)
    {
        // The boat manager comes from the new game and receives the upgrade order given here,
        // which is empty when no boats are passed. The house gets id 1, is marked DISCOVERED and
        // is added to the data manager's building table.
        NewRun.StartGame();
        boatManager = GameUtil.BoatManager;
        boatManager._upgradeOrder.AddRange(boats);
        house.id = 1;
        house.SetStatus(KnowledgeStatus.DISCOVERED, false);
        GameUtil.DataManager._boatBuildingDataTable._datas.Add(house);
        // Registers BuildHouseScene as the builder for the scene name "House", so a later
        // LoadScene("House") creates the house object.
        SceneManager.RegisterScene("House", BuildHouseScene);
        // Passing boats.Length lets BuildModeScene choose between the placeholder upgrade template
        // and a track with one piece per boat.
        var activity = BuildModeScene(boats.Length);
        var station = new GameObject("BuildStation") { layer = (int)LayerType.INTERACTABLE };
        station.SetActive(false);
        // The station stands at (0, 2), the same point the Station helper uses.
        station.transform.position = new Vector3(0f, 2f, 0f);
        station.AddComponent<BoxCollider2D>().isTrigger = true;
        station.AddComponent<Interactable>()._activity = activity;
        station.AddComponent<InputInteraction>();
        station.SetActive(true);
        // After 0.3 s of idle time, INTERACT is held for two steps and released. The activity is
        // returned while build mode is still open.
        EngineHost.Run(0.3f);
        ReInput.Host.SetButton(0, (int)InputType.INTERACT, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)InputType.INTERACT, false);
        return activity;
    }

    // The picked building's scene loads as the build menu loads it; the player confirms where it stands.
    static void PlaceHouse(BuildModeActivity activity)
    {
        // PlaceHouse loads the house scene additively and steps once so it is built. It hands the
        // house to the display's OnComponentSpawned callback, waits 0.5 s, then holds
        // ACTION_ACCEPT for two steps. The button is still held when the method returns.
        SceneManager.LoadScene("House", LoadSceneMode.Additive);
        EngineHost.Step();
        // BuildHouseScene creates only one BoatBuilding, so FindObjectOfType finds that house.
        var building = Object.FindObjectOfType<BoatBuilding>();
        // The cast to BoatStructure gives the delegate the argument type that OnComponentSpawned
        // takes.
        ActionDelegateOverride.Invoke(activity.GetComponentInChildren<BuildModeDisplay>(true).OnComponentSpawned, (BoatStructure)building);
        EngineHost.Run(0.5f);
        ReInput.Host.SetButton(0, (int)InputType.ACTION_ACCEPT, true);
        EngineHost.Step(2);
    }

    [Fact]
    public void BuildingPlacedInBuildModeIsPaidFromTheInventoryAndSavedAndLoadedBack()
    {
        var wood = ScriptableObject.CreateInstance<ItemData>();
        // The house costs 30 glims and two wood. With 100 glims and 5 wood, placing it should
        // leave 100 - 30 = 70 glims and 5 - 2 = 3 wood.
        var activity = EnterBuildMode(Building("House", 30, wood, 2), out BoatManager boatManager);
        GameUtil.CurrencyManager.SetCurrencyNoEvents(100);
        GameUtil.MainInventory.AddItem(wood, 5, false);

        PlaceHouse(activity);

        Assert.True(boatManager.HasBuilding("House"));
        Assert.Equal(70, GameUtil.CurrencyManager.currency);
        Assert.Equal(3, GameUtil.MainInventory.GetItemCount(wood));

        SaveManager.GetInstance().SaveGame();
        // DestroyImmediate removes the old manager at once, so the BoatManager created after
        // loading can only know the house from the loaded save.
        Object.DestroyImmediate(boatManager.gameObject);
        // Currency is set to 0 before loading, so the 70 asserted afterwards must come from the
        // save file.
        GameUtil.CurrencyManager.SetCurrencyNoEvents(0);
        SaveManager.GetInstance().LoadGameFile(0);
        boatManager = new GameObject("BoatManager").AddComponent<BoatManager>();

        Assert.True(boatManager.HasBuilding("House"));
        Assert.True(boatManager.HasBuildingBeenBuiltBefore("House"));
        Assert.Equal(70, GameUtil.CurrencyManager.currency);
    }

    [Fact]
    public void BuildModeEnteredAtTheBuildStationIsLeftWithCancelEndingTheInteraction()
    {
        BuildModeActivity activity = EnterBuildMode(Building("House", 30, ScriptableObject.CreateInstance<ItemData>(), 2), out _);
        // The player and cat positions are recorded after build mode opens, to compare them once
        // it has closed.
        Vector3 stella = GameUtil.PlayerCharacter.transform.position, cat = GameUtil.CatCharacter.transform.position;
        Assert.True(activity.running);
        Assert.IsType<Interactable>(GameUtil.PlayerCharacter._currentInteraction._interactionResponse);

        // The station's menu opens furnishing, as its button's event does in the scene; the player looks a while.
        activity.TransitionToState((int)BuildModeActivity.BuildModeState.CUSTOMIZE);
        // Five seconds pass in CUSTOMIZE before cancel is pressed.
        EngineHost.Run(5f);
        ReInput.Host.SetButton(0, (int)InputType.ACTION_CANCEL, true);
        EngineHost.Step(2);

        Assert.False(activity.running);
        Assert.Null(GameUtil.PlayerCharacter._currentInteraction);
        // One more second runs after leaving, so the characters would have time to fall if they
        // were going to.
        EngineHost.Run(1f);
        // Both stand on the floor where they were, though the gravity gathered meanwhile would carry them through it in a step.
        Assert.True(Vector2.Distance(stella, GameUtil.PlayerCharacter.transform.position) < 0.01f);
        Assert.True(Vector2.Distance(cat, GameUtil.CatCharacter.transform.position) < 0.01f);
    }

    [Fact]
    public void BuildingThePlayerCannotAffordIsNeitherPlacedNorPaid()
    {
        var wood = ScriptableObject.CreateInstance<ItemData>();
        var activity = EnterBuildMode(Building("House", 30, wood, 2), out BoatManager boatManager);
        GameUtil.CurrencyManager.SetCurrencyNoEvents(100);
        // The player can pay the 30 glims but has only 1 of the 2 wood required. Placement must be
        // refused, leaving 100 glims and 1 wood.
        GameUtil.MainInventory.AddItem(wood, 1, false);

        PlaceHouse(activity);

        Assert.False(boatManager.HasBuilding("House"));
        Assert.Equal(100, GameUtil.CurrencyManager.currency);
        Assert.Equal(1, GameUtil.MainInventory.GetItemCount(wood));
    }

    [Fact]
    public void FirstOneFreeIsPlacedWithoutPayingAndRefundsNothingUntilAnotherIsBuilt()
    {
        var wood = ScriptableObject.CreateInstance<ItemData>();
        var house = Building("House", 30, wood, 2);
        // The house is marked first-one-free, and the test never sets currency before placing it.
        house._isFirstOneFree = true;
        var activity = EnterBuildMode(house, out BoatManager boatManager);

        PlaceHouse(activity);

        Assert.True(boatManager.HasBuilding("House"));
        Assert.Equal(0, GameUtil.CurrencyManager.currency);
        // While only one house exists, both the previous glim cost and the previous item
        // requirements are empty.
        Assert.Equal(0, house.GetPreviousGlimCost());
        Assert.Empty(house.GetPreviousItemRequirements());

        // A second component from the "House" scene is added directly through the boat manager,
        // without going through build mode.
        var second = new GameObject("SecondHouse").AddComponent<BoatComponent>();
        second.originalScene = "House";
        boatManager.AddBoatComponent(second);
        var paid = Building("Shop", 30, wood, 2);

        // Once two houses exist, the house reports its full cost of 30 again. The new "Shop"
        // asset, which is not first-one-free, also reports its 30.
        Assert.Equal(30, house.GetPreviousGlimCost());
        Assert.Equal(30, paid.GetPreviousGlimCost());
    }

    [Fact]
    public void LadderOfNoStructureReachesTheFloorBelowIt()
    {
        NewRun.StartGame();
        var ladder = new GameObject("Ladder").AddComponent<BoatAutomaticLadder>();
        // At y = 4.2 the ladder is 3 above the floor, per the inline note. Its climb zone should
        // cover those 3 units plus one story height.
        ladder.transform.position = new Vector3(3f, 4.2f, 0f); // 3 above the first level's floor
        ladder._climbZone = ladder.gameObject.AddComponent<BoxCollider2D>();
        // One step lets the ladder start before UpdateLadder resizes its climb zone.
        EngineHost.Step();

        ladder.UpdateLadder();

        // The third argument is the number of decimal places compared, which allows for
        // floating-point error.
        Assert.Equal(3f + ladder._storyHeight, ladder._climbZone.size.y, 3);
    }

    [Fact]
    public void BlockerUpgradeIsPurchasedOnceItsFlagIsSet()
    {
        NewRun.StartGame();
        var icebreaker = ScriptableObject.CreateInstance<BoatBlockerUpgradeData>();
        icebreaker.flagToSet = GameFlag.BOAT_UPGRADE_ICEBREAKER;
        var rockbreaker = ScriptableObject.CreateInstance<BoatBlockerUpgradeData>();
        rockbreaker.flagToSet = GameFlag.BOAT_UPGRADE_ROCKBREAKER;

        Assert.False(icebreaker.purchased);
        // Only the icebreaker's flag is raised. The rockbreaker has a different flag, so it must
        // stay unpurchased.
        GameFlagManager.GetInstance().AddFlag(GameFlag.BOAT_UPGRADE_ICEBREAKER);

        Assert.True(icebreaker.purchased);
        Assert.False(rockbreaker.purchased);
    }

    [Fact]
    public void BuildMenuOrdersKnownFirstThenCheaperThenByNameAndEmptySlotsLast()
    {
        NewRun.StartGame();
        var wood = ScriptableObject.CreateInstance<ItemData>();
        var unknownCheap = Building("Unknown", 1, wood, 1);
        // unknownCheap gets id 10, and the other three share id 11 through the loop below. Only
        // cheapA is marked DISCOVERED.
        unknownCheap.id = 10;
        var expensive = Building("Expensive", 50, wood, 1);
        var cheapB = Building("B", 10, wood, 1);
        var cheapA = Building("A", 10, wood, 1);
        foreach (var known in new[] { expensive, cheapB, cheapA })
        {
            known.id = 11;
        }
        cheapA.SetStatus(KnowledgeStatus.DISCOVERED, false);
        // The menu includes a null slot, so the comparer has to handle null entries during the
        // sort.
        var menu = new List<BoatComponentData> { unknownCheap, null, expensive, cheapB, cheapA };

        menu.Sort(new BoatComponentDataComparer());

        // Expected order: cheapA before cheapB, since both cost 10 and A sorts first by name.
        // expensive (50) comes next. unknownCheap comes after all three even though it costs only
        // 1, and the null slot is last.
        Assert.Equal(new BoatComponentData[] { cheapA, cheapB, expensive, unknownCheap, null }, menu);
    }

    // Player 0 presses a button for two frames and lets it go, then waits a moment.
    static void Press(InputType input)
    {
        // The button is held for two steps, released, and followed by 0.3 s for the response to
        // settle.
        ReInput.Host.SetButton(0, (int)input, true);
        EngineHost.Step(2);
        ReInput.Host.SetButton(0, (int)input, false);
        EngineHost.Run(0.3f);
    }

    // A station of the first level, where Stella stands: its trigger, its response and its INTERACT.
    static T Station<T>(string name) where T : InteractionResponse
    {
        // The station is returned inactive. The caller fills the response's fields and must call
        // SetActive(true) itself, as both station tests do.
        var station = new GameObject(name) { layer = (int)LayerType.INTERACTABLE };
        station.SetActive(false);
        station.transform.position = new Vector3(0f, 2f, 0f); // where Stella stands on the floor
        station.AddComponent<BoxCollider2D>().isTrigger = true;
        station.AddComponent<InputInteraction>();
        return station.AddComponent<T>();
    }

    // A shrine as a level holds it: INTERACT focuses and shows its upgrade screen, whose blocker track (the icebreaker,
    // then the rockbreaker) buys the next upgrade on ACTION_ACCEPT when its glims and items are there.
    [Fact]
    public void ShrinesFirstInteractOpensItsTrackWhichRefusesAnUnaffordableUpgradeAndBuysAnAffordableOne()
    {
        NewRun.StartGame();
        var ore = ScriptableObject.CreateInstance<ItemData>();
        var icebreaker = ScriptableObject.CreateInstance<BoatBlockerUpgradeData>();
        icebreaker.flagToSet = GameFlag.BOAT_UPGRADE_ICEBREAKER;
        // The icebreaker costs 40 glims and 2 ore. The rockbreaker gets no cost and only its flag.
        icebreaker.glimCost = 40;
        icebreaker.requirements.Add(new BoatData.RequiredItem { item = ore, quantity = 2 });
        var rockbreaker = ScriptableObject.CreateInstance<BoatBlockerUpgradeData>();
        rockbreaker.flagToSet = GameFlag.BOAT_UPGRADE_ROCKBREAKER;
        GameUtil.BoatManager._boatBlockerUpgrades.AddRange(new[] { icebreaker, rockbreaker });

        // The screen gets a RectTransform when created and stays inactive until the shrine
        // interaction shows it.
        var screen = new GameObject("ShrineScreen", typeof(RectTransform));
        screen.SetActive(false);
        var display = screen.AddComponent<ShrineUpgradeDisplay>();
        // The track has two pieces, one for each blocker upgrade added to the boat manager.
        var track = UpgradeTrack<BlockersUpgradeTrack>(display, 2);
        var shrine = Station<OpenShrineDisplayInteractionResponse>("Shrine");
        shrine._sequence = Make<PlaySequence>("Sequence", shrine.transform);
        shrine._display = display;
        shrine.gameObject.SetActive(true);
        // 20 glims is less than the icebreaker's 40, while the 2 ore already meet its requirement.
        GameUtil.CurrencyManager.SetCurrencyNoEvents(20);
        GameUtil.MainInventory.AddItem(ore, 2, false);
        EngineHost.Run(0.3f);

        Press(InputType.INTERACT);
        Assert.True(track.visible && track.focused);
        Press(InputType.ACTION_ACCEPT);
        Assert.False(icebreaker.purchased);
        // The refused purchase leaves the 20 glims untouched.
        Assert.Equal(20, GameUtil.CurrencyManager.currency);

        // With 45 glims the same press succeeds, leaving 45 - 40 = 5 glims and 2 - 2 = 0 ore. Only
        // the icebreaker is bought, and the rockbreaker stays unpurchased.
        GameUtil.CurrencyManager.SetCurrencyNoEvents(45);
        Press(InputType.ACTION_ACCEPT);
        Assert.True(icebreaker.purchased);
        Assert.False(rockbreaker.purchased);
        Assert.Equal(5, GameUtil.CurrencyManager.currency);
        Assert.Equal(0, GameUtil.MainInventory.GetItemCount(ore));
    }

    // A fast travel station as a level holds it: INTERACT turns its switch on, whose objects raise the flags that show the
    // navigation map as the fast travel map; the cursor moved onto an isle of the map (revealed in the save), UI_SUBMIT
    // picks the isle.
    [Fact]
    public void FastTravelMapOpenedAtItsStationPicksTheIsleUnderTheCursor()
    {
        NewRun.StartGame();
        NavMap map = GameUtil.NavSystem._navMap;
        // The reveal buffer has one byte per cell of the reveal handler's width times height, and
        // is placed in the current save before the map is opened.
        var revealed = new byte[map._revealHandler._width * map._revealHandler._height]; // the save's map, all revealed by the boat's travels
        System.Array.Fill(revealed, (byte)255);
        SaveManager.GetInstance().CurrentSaveGame._mapReveal = revealed;
        var isle = new GameObject("Isle") { tag = "FastTravelPoint", layer = (int)LayerType.MAP };
        // SetParent with false keeps the local values, so the local position set next is measured
        // inside the destination holder.
        isle.transform.SetParent(map._destinationHolder, false);
        isle.transform.localPosition = new Vector3(5f, 2f, 0f);
        // The isle's collider is 4 wide and 8 tall around local (5, 2). It covers x from 3 to 7
        // and y from -2 to 6 in the holder's units.
        isle.AddComponent<BoxCollider2D>().size = new Vector2(4f, 8f);
        isle.AddComponent<NavObject>();
        var station = Station<FastTravelMapInteractionResponse>("FastTravelStation");
        station._targetSwitch = station.gameObject.AddComponent<BaseSwitch>();
        // Each of the two flags gets a child object carrying a TempFlagWhenEnabled named after
        // that flag. The switch enables both objects when it turns on.
        station._targetSwitch._enableWhenActive = System.Array.ConvertAll(new[] { GameFlag.TEMP_STELLA_SHOW_NAVIGATION_MAP, GameFlag.TEMP_STELLA_FAST_TRAVEL_MAP }, flag =>
        {
            var raise = Make<TempFlagWhenEnabled>(flag.ToString(), station.transform);
            raise._flag.flag = flag;
            return raise.gameObject;
        });
        // In ON_OFF mode with _toggleOnInteractionEnd set, the switch is expected to turn back off
        // when the interaction ends. The test checks this through the map's alpha returning to 0.
        station._toggleMode = ToggleSwitchInteractionResponse.ToggleMode.ON_OFF;
        station._toggleOnInteractionEnd = true;
        station._target = station.gameObject.AddComponent<LastInteractingCharacterTarget>();
        station._target._interactionResponse = station;
        station.gameObject.SetActive(true);
        EngineHost.Run(0.3f);

        Press(InputType.INTERACT);
        EngineHost.Run(1f);
        // One second after INTERACT, the map's canvas group must be fully visible.
        Assert.Equal(1f, map._canvasGroup.alpha);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(0.5f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        // The cursor is read after the axis is released, so the value compared is where it came to
        // rest.
        Vector2 cursor = map._cursor.transform.localPosition;

        Press(InputType.UI_SUBMIT);
        EngineHost.Run(1f);
        // Submitting sets both the origin and the destination to the cursor's position, then the
        // map fades out and the station stops running.
        Assert.Equal(cursor, GameUtil.NavSystem.origin);
        Assert.Equal(cursor, GameUtil.NavSystem.destination);
        Assert.Equal(0f, map._canvasGroup.alpha);
        Assert.False(station.running);
    }

    /// <summary>
    /// Returns a boat asset whose scene path is Assets/Scenes/Boat followed by the enum name of the
    /// type. It has a glim cost and a single item requirement.
    /// </summary>
    static BoatData Boat(BoatType type, int glim, ItemData planks, int quantity)
    {
        var boat = ScriptableObject.CreateInstance<BoatData>();
        boat.type = type;
        boat.scene = Levels.Scene("Assets/Scenes/Boat/" + type);
        boat.glimCost = glim;
        boat.requiredItems.Add(new BoatData.RequiredItem { item = planks, quantity = quantity });
        return boat;
    }

    // The build mode's upgrade screen as its prefab holds it: the shrine's upgrade display holding the boat's upgrade track.
    static ShrineUpgradeDisplay UpgradeScreen(int boats)
    {
        // The upgrade screen is a prefab template, and its single track holds one piece per boat.
        var screen = EngineHost.CreatePrefab("Upgrade").AddComponent<ShrineUpgradeDisplay>();
        UpgradeTrack<BoatUpgradeTrack>(screen, boats);
        return screen;
    }

    // An upgrade display's track (the game's tracks hold the same fields, without a common base): a one-row grid with a
    // piece per upgrade, and the chosen upgrade's requirements, glim cost and description.
    static T UpgradeTrack<T>(ShrineUpgradeDisplay screen, int upgrades) where T : UIFocusPiece
    {
        // ACTION_CANCEL closes the screen, and ACTION_ACCEPT is set below as the track's purchase
        // input.
        screen._closeInput = Characters.Press(InputType.ACTION_CANCEL);
        T piece = Make<T>("Track", screen.transform);
        // Fields are assigned through dynamic, so the names are resolved at run time. A track type
        // lacking one of these fields fails with a RuntimeBinderException, not at compile time.
        dynamic track = piece;
        screen._track = piece;
        // The chained assignment gives the screen and the track the same UpgradeTrackDisplay
        // component.
        screen._trackDisplay = track._upgradeTrackDisplay = piece.gameObject.AddComponent<UpgradeTrackDisplay>();
        track._purchaseInput = Characters.Press(InputType.ACTION_ACCEPT);
        track._requirementsContainer = Make<RectTransform>("Requirements", piece.transform);
        RequirementDisplayComponent requirement = track._requirementsTemplate = EngineHost.CreatePrefab("Requirement").AddComponent<RequirementDisplayComponent>();
        requirement._quantity = Make<TextMeshProUGUI>("Quantity", requirement.transform);
        requirement._name = Make<TextMeshProUGUI>("Name", requirement.transform);
        requirement._icon = requirement.gameObject.AddComponent<Image>();
        track._descriptionText = Make<TextMeshProUGUI>("Description", piece.transform);
        track._glimCost = Make<TextMeshProUGUI>("GlimCost", piece.transform);
        GridSelectorPiece selector = track._upgradeSelector = Make<GridSelectorPiece>("Upgrades", piece.transform);
        // The grid scrolls horizontally with orientationConstraint 1, so every upgrade piece sits
        // in one row under Content.
        selector._gridSettings = new GridSelectorUtility.GridSettings { viewport = (RectTransform)selector.transform, content = Make<RectTransform>("Content", selector.transform), orientation = GridSelectorUtility.Orientation.Horizontal, orientationConstraint = 1 };
        selector._gridControls.moveRight = Characters.Axis(ConfigurableInput.AxisDirection.Right);
        selector._gridControls.moveLeft = Characters.Axis(ConfigurableInput.AxisDirection.Left);
        for (int i = 0; i < upgrades; i++)
        {
            // Each upgrade slot is a SelectablePiece under the grid content and is passed to
            // Characters.Validate as it is created.
            Characters.Validate(Make<SelectablePiece>("Upgrade" + i, selector._gridSettings.content));
        }
        return piece;
    }

    // HORIZONTAL pushed right for a frame: the track's inputs have no cooldown.
    static void MoveRight()
    {
        // The axis is held for a single step, then 0.3 s passes. Each call is expected to move the
        // selection by one slot.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Step();
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Run(0.3f);
    }

    // In build mode's upgrade screen, HORIZONTAL moves from the boat sailed to the next one, which ACTION_ACCEPT buys with
    // glim and planks; the one after it is refused while unaffordable, and ACTION_CANCEL leaves build mode.
    [Fact]
    public void BoatUpgradeScreenBuysTheNextBoatRefusesAnUnaffordableOneAndCancelLeaves()
    {
        var planks = ScriptableObject.CreateInstance<ItemData>();
        // The boats are STARTUP (free, 0 planks), LARGE (50 glims, 2 planks) and HUGE (500 glims,
        // 2 planks), in that upgrade order.
        BoatData large = Boat(BoatType.LARGE, 50, planks, 2);
        BuildModeActivity activity = EnterBuildMode(Building("House", 30, planks, 2), out BoatManager boatManager,
            Boat(BoatType.STARTUP, 0, planks, 0), large, Boat(BoatType.HUGE, 500, planks, 2));
        // With 120 glims and 3 planks, LARGE is affordable and HUGE is not.
        GameUtil.CurrencyManager.SetCurrencyNoEvents(120);
        GameUtil.MainInventory.AddItem(planks, 3, false);
        // The station's menu opens the upgrades, as its button's event does in the scene.
        activity.TransitionToState((int)BuildModeActivity.BuildModeState.UPGRADE);
        EngineHost.Run(0.5f);
        // Index 0 is the first boat in the upgrade order, STARTUP.
        var selector = activity.GetComponentInChildren<BoatUpgradeTrack>()._upgradeSelector;
        Assert.Equal(0, selector.currentIndex);

        MoveRight();
        Assert.Equal(1, selector.currentIndex);
        Press(InputType.ACTION_ACCEPT);
        Assert.Same(large, boatManager.GetCurrentBoatData());
        // Buying LARGE leaves 120 - 50 = 70 glims and 3 - 2 = 1 plank.
        Assert.Equal(70, GameUtil.CurrencyManager.currency);
        Assert.Equal(1, GameUtil.MainInventory.GetItemCount(planks));

        MoveRight();
        Press(InputType.ACTION_ACCEPT);
        // HUGE needs 500 glims and 2 planks, but only 70 glims and 1 plank remain. The selection
        // moves to 2, but the purchase is refused and LARGE stays the current boat.
        Assert.Equal(2, selector.currentIndex);
        Assert.Same(large, boatManager.GetCurrentBoatData());
        Assert.Equal(70, GameUtil.CurrencyManager.currency);

        // ACTION_CANCEL from the upgrade screen ends build mode entirely.
        Press(InputType.ACTION_CANCEL);
        Assert.False(activity.running);
    }
}
