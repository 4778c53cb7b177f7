/*
 * These tests drive a few game components through the engine host. Each test builds objects while
 * they are inactive, fills in their fields and then activates them. It then moves time forward
 * with EngineHost.Step, which counts frames, or EngineHost.Run, which counts seconds, and asserts
 * on the state that results. Some tests also call NewRun.StartGame when a component needs a
 * running game. The order of building, configuring and only then activating matters, because the
 * components' enable-time logic should see the fields already set.
 */
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Xunit;

// The game's small scripts with a job of their own, run on the engine stand-in as Unity runs them.
public class EngineScriptsTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so NewRun.Start runs before each one.
    /// </summary>
    public EngineScriptsTests()
    {
        NewRun.Start();
    }

    /// <summary>
    /// Deactivating the object before adding components holds back Unity's Awake and OnEnable until
    /// the caller's own SetActive(true).
    /// </summary>
    static GameObject Scene(string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (System.Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    [Fact]
    public void TriggerDisablesItsObjectsWhileSomethingIsInsideAndRestoresThemAfter()
    {
        var lamp = new GameObject("Lamp");
        GameObject zone = Scene("Zone", typeof(BoxCollider2D), typeof(DisableOnTriggerEnter));
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        zone.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        zone.GetComponent<DisableOnTriggerEnter>()._objects = new[] { lamp };
        zone.SetActive(true);
        // Zero gravity keeps the body exactly where the test puts it between steps, and x = 5 is
        // well clear of the 2 by 2 trigger around the origin.
        var player = new GameObject("Player", typeof(Rigidbody2D), typeof(CircleCollider2D));
        player.GetComponent<Rigidbody2D>().gravityScale = 0f;
        player.transform.position = new Vector3(5f, 0f, 0f);

        // A few frames give physics time to report an entry or an exit before the lamp is checked.
        EngineHost.Step(3);
        Assert.True(lamp.activeSelf);

        player.transform.position = Vector3.zero;
        EngineHost.Step(3);
        Assert.False(lamp.activeSelf);

        player.transform.position = new Vector3(5f, 0f, 0f);
        EngineHost.Step(3);
        Assert.True(lamp.activeSelf);
    }

    // A window lit while its room is occupied, the room covered by two overlapping triggers: a body going from one into
    // the other keeps the light on until it has left both.
    [Fact]
    public void WindowLitWhileItsRoomIsOccupiedStaysLitUntilTheLastTriggerIsLeft()
    {
        NewRun.StartGame();
        GameObject window = Scene("Window", typeof(WindowStateController));
        var controller = window.GetComponent<WindowStateController>();
        var glass = window.AddComponent<SpriteRenderer>();
        var lightColor = ScriptableObject.CreateInstance<ColorData>();
        lightColor.color = Color.white;
        controller._light = new WindowStateController.LightController
        {
            _litWhenOccupied = true, _lightColor = lightColor, _lightSourceColor = lightColor,
            _windowSprites = new[] { glass }, _lightSources = new GameObject[0],
        };
        controller._occluder = new WindowStateController.OccluderController();
        controller._occupancyTriggers = new EventOnTrigger[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject room = Scene("Room" + i, typeof(BoxCollider2D), typeof(EventOnTrigger));
            // Room0 spans x from -1 to 1 and Room1 spans x from 0.5 to 2.5, so the two overlap
            // between 0.5 and 1.
            room.transform.position = new Vector3(i * 1.5f, 0f, 0f);
            room.GetComponent<BoxCollider2D>().isTrigger = true;
            room.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
            room.SetActive(true);
            controller._occupancyTriggers[i] = room.GetComponent<EventOnTrigger>();
        }
        window.SetActive(true);
        var body = new GameObject("Body", typeof(Rigidbody2D), typeof(CircleCollider2D));
        body.GetComponent<Rigidbody2D>().gravityScale = 0f;
        body.transform.position = new Vector3(5f, 0f, 0f);
        // With the body outside both rooms, the window settles unlit with a glass alpha of 0.
        EngineHost.Run(0.2f);
        Assert.Equal(0f, glass.color.a);

        var lit = new List<bool>();
        // At -0.5 the body is in Room0 only, at 1 it is in both, at 2.2 it is in Room1 only and at
        // 5 it is in neither. The light goes off only at the last position.
        foreach (float x in new[] { -0.5f, 1f, 2.2f, 5f })
        {
            body.transform.position = new Vector3(x, 0f, 0f);
            EngineHost.Step(3);
            lit.Add(glass.color.a > 0f);
        }
        Assert.Equal(new[] { true, true, true, false }, lit);
    }

    // Teleporters enabled show all but the current one, and stay shown once their switch has turned itself off again.
    [Fact]
    public void TeleportersEnabledShowAllButTheCurrentOneOnceTheirSwitchTurnsItselfOff()
    {
        GameObject group = Scene("Teleporters", typeof(EnableTeleportersOnCondition));
        var teleporters = group.GetComponent<EnableTeleportersOnCondition>();
        for (int i = 0; i < 3; i++)
        {
            teleporters._toggleObjects.Add(new GameObject("Teleporter" + i));
        }
        teleporters.currentTeleporterIndex = 1;
        group.SetActive(true);

        // The group's own object has already turned itself off during activation, yet the
        // teleporter states it set remain in place.
        Assert.False(group.activeSelf);
        // Index 1 is the current teleporter, so it is the only one left hidden.
        Assert.Equal(new[] { true, false, true }, teleporters._toggleObjects.ConvertAll(teleporter => teleporter.activeSelf));
    }

    [Fact]
    public void DelayedToggleFlipsItsObjectsOnceTheDelayHasPassed()
    {
        var door = new GameObject("Door");
        GameObject toggler = Scene("Toggler", typeof(ToggleObjectsOnEnableDelayed));
        var toggle = toggler.GetComponent<ToggleObjectsOnEnableDelayed>();
        toggle._gameObjects = new[] { door };
        toggle._delay = 0.5f;
        toggle._onlyToggleOnce = true;
        toggler.SetActive(true);

        // At 0.4 seconds the 0.5 second delay has not yet passed, so the door is untouched.
        EngineHost.Run(0.4f);
        Assert.True(door.activeSelf);
        EngineHost.Run(0.2f);
        Assert.False(door.activeSelf);
        // With _onlyToggleOnce set, the component disables itself after its one toggle.
        Assert.False(toggle.enabled);
    }

    // A door to the start menu as the level's scene holds it: a LoadLevel whose scene field holds only the level's name.
    [Fact]
    public void LoadLevelGivenOnlyItsLevelsNameLoadsThatLevel()
    {
        NewRun.StartGame();
        GameObject door = Scene("Door", typeof(LoadLevel));
        // The private path field is written through reflection, so that it holds just the level's
        // name rather than a full scene path.
        typeof(SceneField).GetField("path", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(door.GetComponent<LoadLevel>()._levelToLoad, GameLevel.START_MENU);
        door.SetActive(true);

        // Three seconds leave room for the level load to finish before the check.
        EngineHost.Run(3f);
        Assert.True(NewRun.InLevel(GameLevel.START_MENU));
    }

    // A cooking pot as a level holds it, given only its inventories, trade and recipe table (no toggles, sequences or
    // timer objects): Stella puts her carrot in through her trade window (INTERACT, ACTION_ACCEPT, UI_COMMIT_TRADE) and
    // the pot cooks it into soup.
    [Fact]
    public void CookingPotGivenItsInventoriesCooksWhatStellaPutsInWithoutAnException()
    {
        NewRun.StartGame();
        var logged = new System.Collections.Generic.List<string>();
        // Each line is prefixed with its LogType, so a check at the end can pick out logged
        // exceptions.
        System.Action<string, LogType> onLogged = (message, type) => logged.Add(type + ": " + message);
        EngineHost.Logged += onLogged;
        var carrot = ScriptableObject.CreateInstance<ItemData>();
        var cooking = ScriptableObject.CreateInstance<CookingProperties>();
        cooking.properties.Add(CookingProperty.VEGGIE);
        // The carrot carries its VEGGIE property as additional data, attached through a
        // CookingProperties object.
        carrot.AdditionalData = new ScriptableObject[] { cooking };
        var soup = ScriptableObject.CreateInstance<ItemData>();
        var recipe = ScriptableObject.CreateInstance<RecipeKnowledge>();
        recipe._required.Add(new RecipeInput { useSpecificItem = true, allowedIngredients = new System.Collections.Generic.List<ItemData> { carrot } });
        // The recipe has one stage that takes a flat 1 second and turns the carrot into soup.
        recipe._stages.Add(new RecipeStage { overrideItemTime = true, timeRequiredOverride = 1f, output = soup });
        GameObject pot = Scene("CookingPot", typeof(BoxCollider2D), typeof(DirectTradeHandler), typeof(CraftingResponse), typeof(InputInteraction));
        pot.layer = (int)LayerType.INTERACTABLE;
        pot.transform.position = new Vector3(0.5f, 2f, 0f);
        pot.GetComponent<BoxCollider2D>().isTrigger = true;
        var cook = pot.GetComponent<CraftingResponse>();
        cook._technical.recipeTable = ScriptableObject.CreateInstance<RecipeTable>();
        cook._technical.recipeTable._recipes.Add(recipe);
        cook._technical.tradeHandler = pot.GetComponent<DirectTradeHandler>();
        // Ingredients go into the Container input, while the finished soup is counted in the
        // separate Inventory output.
        cook._technical.inputInventory = new GameObject("Input").AddComponent<Container>();
        cook._technical.outputInventory = new GameObject("Output").AddComponent<Inventory>();
        pot.SetActive(true);
        EngineHost.Run(0.3f);

        // The carrot has to be in Stella's main inventory so that the trade window has something
        // to offer.
        GameUtil.MainInventory.AddItem(carrot, 1);
        foreach (InputType input in new[] { InputType.INTERACT, InputType.ACTION_ACCEPT, InputType.UI_COMMIT_TRADE })
        {
            // Each button is held for two frames and then released, followed by 0.3 seconds of
            // idle time, so every press registers once before the next one.
            ReInput.Host.SetButton(0, (int)input, true);
            EngineHost.Step(2);
            ReInput.Host.SetButton(0, (int)input, false);
            EngineHost.Run(0.3f);
        }
        // The 1.5 seconds exceed the stage's 1 second cooking time.
        EngineHost.Run(1.5f);

        Assert.Equal(1, cook._technical.outputInventory.GetItemCount(soup));
        // The handler is removed before the assertions so that a failing test does not leave it
        // attached.
        EngineHost.Logged -= onLogged;
        Assert.DoesNotContain(logged, line => line.StartsWith("Exception"));
    }
}
