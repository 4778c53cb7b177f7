/*
 * Checks the game's flags, level transitions, save files, serializer, clock and currency as xUnit
 * facts. Each fact gets a fresh engine session from the constructor. The five facts that need the
 * game's singletons call NewRun.StartGame and step once before reaching GameFlagManager,
 * SaveManager, LevelTransitioner or GameUtil. The save-file fact then restarts with keepSaves to
 * see what the files under the persistent data path bring back. The serializer, backup and clock
 * facts build their objects directly, with no game started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game's core services: flags, level changes, saves and the clock and purse they keep.
public class CoreServicesTests
{
    static string Saves => Application.persistentDataPath;

    /// <summary>
    /// xUnit builds a new instance for every fact, so each fact starts from its own NewRun.Start
    /// session rather than from state another fact left.
    /// </summary>
    public CoreServicesTests()
    {
        NewRun.Start();
    }

    /// <summary>
    /// Makes a named item asset and adds it to the data manager's item table, so lookups in that
    /// table find it; each call adds a new asset, even when the name is already there.
    /// </summary>
    static ItemData Item(string name)
    {
        var item = ScriptableObject.CreateInstance<ItemData>();
        item.name = name;
        GameUtil.DataManager._itemDataTable._datas.Add(item);
        return item;
    }

    // The scene's activity log shows glim gains with its message prefab (an asset the start leaves empty).
    [Fact]
    public void FlagSetIsReadAndHeardAndTempFlagsAreDroppedOnANewGame()
    {
        NewRun.StartGame();
        EngineHost.Step();
        var lamp = new GameObject("Lamp");
        var switcher = new GameObject("LampSwitch");
        // The switcher stays inactive while FlagEnable is filled in, so the component's
        // enable-time setup already sees UNLOCK_DLC0 as its requirement and the lamp as its
        // target.
        switcher.SetActive(false);
        var flagEnable = switcher.AddComponent<FlagEnable>();
        flagEnable._doCheckOnEachFlagChange = true;
        flagEnable._requiredComplete.Add(new SearchableGameFlag { flag = GameFlag.UNLOCK_DLC0 });
        flagEnable._enableObjects.Add(lamp);
        switcher.SetActive(true);
        Assert.False(lamp.activeSelf);

        GameFlagManager flags = GameFlagManager.GetInstance();
        flags.AddFlag(GameFlag.UNLOCK_DLC0);
        // TEMP_STOP_BOAT and UNLOCK_DLC1 are added with true, UNLOCK_DLC0 without it; the clear
        // below shows which of them outlive a new game.
        flags.AddFlag(GameFlag.TEMP_STOP_BOAT, true);
        flags.AddFlag(GameFlag.UNLOCK_DLC1, true);
        Assert.True(flags.HasFlag(GameFlag.UNLOCK_DLC0));
        // The lamp turns on without any call from the test, because _doCheckOnEachFlagChange makes
        // FlagEnable check again when a flag is added.
        Assert.True(lamp.activeSelf);

        // Clearing the current slot starts a new game. The plain flag and the TEMP_ flag are
        // expected to be gone, even though TEMP_STOP_BOAT was added with true. UNLOCK_DLC1 stays,
        // and the lamp goes off again through the same flag-change check.
        SaveManager.GetInstance().ClearSaveFile(SaveManager.GetInstance().CurrentSaveGameIndex);

        Assert.False(flags.HasFlag(GameFlag.UNLOCK_DLC0));
        Assert.False(flags.HasFlag(GameFlag.TEMP_STOP_BOAT));
        Assert.True(flags.HasFlag(GameFlag.UNLOCK_DLC1));
        Assert.False(lamp.activeSelf);
    }

    [Fact]
    public void LevelChangeLoadsTheNewSceneAndRaisesItsEventsInOrder()
    {
        NewRun.StartGame();
        EngineHost.Step();
        // Loading the Island scene path now runs this builder, which makes the level object with
        // its LevelSettings.
        SceneManager.RegisterScene("Island", () => new GameObject("Level", typeof(LevelSettings)));
        LevelTransitioner transitioner = LevelTransitioner.GetInstance();
        var events = new List<string>();
        transitioner.LeavingLevel += () => events.Add("Leaving");
        transitioner.AfterLevelUnload += () => events.Add("Unloaded");
        // This handler reads CurrentLevel while the event fires, so its entry also proves the new
        // level is already set at that point.
        transitioner.CurrentLevelChanged += () => events.Add("Changed:" + transitioner.CurrentLevel.levelName);
        transitioner.MainLevelReady += () => events.Add("MainReady");
        transitioner.BeforeSecondAdditionalLevelLoad += () => events.Add("BeforeSecond");
        transitioner.FinalAdditionalLevelLoad += () => events.Add("Final");
        transitioner.LevelReady += () => events.Add("Ready");

        transitioner.CleanLoadLevel("Assets/Scenes/Island.unity");
        // The loading flag is already set when CleanLoadLevel returns, before any frame runs.
        Assert.True(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_SCENE_LOADING));
        // Runs at most ten frames and stops as soon as isLoading clears, so a load that never ends
        // fails the asserts instead of hanging the test.
        for (int i = 0; i < 10 && transitioner.isLoading; i++)
        {
            EngineHost.Step();
        }

        // Leaving and unloading come before the level change, and LevelReady fires last, after the
        // main and additional level loads.
        Assert.Equal(new[] { "Leaving", "Unloaded", "Changed:Island", "MainReady", "BeforeSecond", "Final", "Ready" }, events);
        Assert.Equal("Island", SceneManager.GetActiveScene().name);
        Assert.Null(UnityEngine.Object.FindObjectOfType<PersistentObjectSpawnManagers>());
        Assert.False(GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_SCENE_LOADING));
        Assert.True(transitioner.isFirstLevelLoaded);
    }

    // A boat level whose LoadSpiritAsync asks for the deer (its scene holds the spirit) and hands it the level's agenda entry.
    [Fact]
    public void LevelLoadsTheSpiritItsLoadSpiritAsyncAsksFor()
    {
        NewRun.StartGame();
        EngineHost.Step();
        var deer = ScriptableObject.CreateInstance<SpiritData>();
        // SceneField is made without running its constructor, and its private path field is set by
        // reflection, so the spirit's scene is the Deer scene registered below.
        deer.general = new GeneralSpiritData { _type = SpiritType.DEER, _spiritScene = (SceneField)RuntimeHelpers.GetUninitializedObject(typeof(SceneField)) };
        typeof(SceneField).GetField("path", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(deer.general._spiritScene, "Assets/Scenes/Deer.unity");
        deer.mood = new MoodData { _hungryBuff = ScriptableObject.CreateInstance<MoodBuffData>(), _starvingBuff = ScriptableObject.CreateInstance<MoodBuffData>() };
        GameUtil.DataManager._spiritDataTable._datas.Add(deer);
        SceneManager.RegisterScene("Deer", () =>
        {
            var spirit = new GameObject("Deer", typeof(Rigidbody2D));
            spirit.SetActive(false);
            spirit.AddComponent<SpiritManager>()._type = SpiritType.DEER;
            var agenda = new GameObject("Agenda");
            agenda.transform.SetParent(spirit.transform);
            spirit.AddComponent<Character>()._agenda = agenda.AddComponent<Agenda>();
            new GameObject("Sprite", typeof(tk2dSprite), typeof(tk2dSpriteAnimator)).transform.SetParent(spirit.transform);
            new GameObject("Spawn", typeof(UseSpawnPoint)).transform.SetParent(spirit.transform);
            spirit.SetActive(true);
        });
        SceneManager.RegisterScene("Boat", () =>
        {
            new GameObject("Level", typeof(LevelSettings));
            var load = new GameObject("LoadDeer");
            // LoadDeer stays inactive until LoadSpiritAsync has its spirit and the Wander entry is
            // its child.
            load.SetActive(false);
            load.AddComponent<LoadSpiritAsync>()._spiritToLoad = deer;
            // This child entry is what the deer's agenda is expected to run once the deer is
            // loaded, as the final assert checks by name.
            new GameObject("Wander", typeof(DoNothingAgendaEntry)).transform.SetParent(load.transform);
            load.SetActive(true);
        });

        LevelTransitioner.GetInstance().CleanLoadLevel("Assets/Scenes/Boat.unity");
        EngineHost.Step(10);

        Agenda deerAgenda = GameUtil.GetSpiritManager(SpiritType.DEER).GetComponent<Character>()._agenda;
        Assert.Equal("Wander", deerAgenda.activeEntry.name);
    }

    [Fact]
    public void SavedGameIsWrittenToItsFileAndLoadedBackInANewSession()
    {
        NewRun.StartGame();
        EngineHost.Step();
        GameUtil.MainInventory.AddItem(Item("Plank"), 3);
        GameUtil.CurrencyManager.currency = 120;
        GameFlagManager.GetInstance().AddFlag(GameFlag.UNLOCK_DLC2);
        // Writes slot 0, which lands in SF_SAVE_GAME0.sav under the persistent data path.
        SaveManager.GetInstance().SaveGame();
        Assert.True(File.Exists(Path.Combine(Saves, "SF_SAVE_GAME0.sav")));

        // The boot loads the save and the first slot continues it; the item is a data asset the start leaves
        // out, so the save is read again once the data manager holds it.
        NewRun.Start(keepSaves: true);
        NewRun.StartGame();
        EngineHost.Step();
        Assert.Equal(120, GameUtil.CurrencyManager.currency);
        Assert.True(GameFlagManager.GetInstance().HasFlag(GameFlag.UNLOCK_DLC2));

        // Plank is registered in the new session's table, then slot 0 is read again, so this time
        // its three planks are found.
        ItemData plank = Item("Plank");
        SaveManager.GetInstance().LoadGameFile(0);
        Assert.True(GameUtil.MainInventory.HasItemQuantity(plank, 3));
    }

    [Fact]
    public void SerializerRoundTripsTheShapesTheSaveGameHolds()
    {
        // Filled directly, with no session, holding one value of each shape the serializer must
        // carry: strings, byte arrays, a flag list, a spirit state, savable-object bytes and map
        // links.
        var saveGame = new SaveGame { _playerName = "Astrid", _mapReveal = new byte[] { 1, 2, 3 } };
        saveGame.RefreshGameFlagManagerLink(new List<GameFlag> { GameFlag.INTRO_SEQUENCE_DONE, GameFlag.UNLOCK_DLC0 });
        var spirit = new SpiritState(null) { _lastHugTime = 3.5f };
        spirit.GetStatusFlags().Add(StatusFlag.ON_BOARD);
        saveGame.SpiritsData[(int)SpiritType.DEER] = spirit;
        saveGame.UpdateSavableObjectData("Island:Chest/Inventory", new byte[] { 9, 8, 7 });
        // The item name list holds a null, which must come back as a null entry rather than be
        // dropped.
        saveGame.AddMapInfoLink("Island", new SavedMapInfoLink { serializationId = 42L, gameFlag = GameFlag.UNLOCK_DLC1, itemNames = new List<string> { "Plank", null }, statusFlag = StatusFlag.ON_BOARD });

        SaveGame loaded = DataSerializer.Deserialize<SaveGame>(DataSerializer.Serialize(saveGame));

        Assert.Equal("Astrid", loaded._playerName);
        Assert.Equal(new byte[] { 1, 2, 3 }, loaded._mapReveal);
        Assert.Equal(new[] { GameFlag.INTRO_SEQUENCE_DONE, GameFlag.UNLOCK_DLC0 }, loaded.GetGameFlags());
        SpiritState deer = loaded.GetSpiritState(SpiritType.DEER);
        Assert.True(deer.HasStatusFlag(StatusFlag.ON_BOARD));
        Assert.Equal(3.5f, deer._lastHugTime);
        Assert.Equal(new byte[] { 9, 8, 7 }, loaded.GetSavableObjectData("Island:Chest/Inventory"));
        // Map links come back as an enumerator, so MoveNext must run before Current is read.
        IEnumerator<SavedMapInfoLink> links = loaded.GetMapInfoLinks("Island");
        Assert.True(links.MoveNext());
        Assert.Equal(42L, links.Current.serializationId);
        Assert.Equal(GameFlag.UNLOCK_DLC1, links.Current.gameFlag);
        Assert.Equal(new[] { "Plank", null }, links.Current.itemNames);
        Assert.False(loaded.IsEmpty());
    }

    [Fact]
    public void BackupSaveIsReadWhenTheMainSaveIsCorrupt()
    {
        var system = new SteamSaveSystem<SaveGame>("SLOT", "SLOT_BACKUP");
        system.GetData()._playerName = "First";
        system.Save();
        system.GetData()._playerName = "Second";
        // After the second save the main file holds Second; the backup still holds First, as the
        // final assert shows.
        system.Save();
        string main = Path.Combine(Saves, "SLOT.sav");
        byte[] bytes = File.ReadAllBytes(main);
        // Keeps only the first half of the main file's bytes, e.g. 50 of 100, so the file no
        // longer reads as a save.
        File.WriteAllBytes(main, bytes[..(bytes.Length / 2)]);

        var reloaded = new SteamSaveSystem<SaveGame>("SLOT", "SLOT_BACKUP");
        reloaded.Load();

        Assert.Equal("First", reloaded.GetData()._playerName);
        Assert.True(reloaded.IsReady);
    }

    [Fact]
    public void ClockRaisesEachHourAndReadsRangesAcrossMidnight()
    {
        var go = new GameObject("Clock");
        go.SetActive(false);
        var clock = go.AddComponent<ScheduleManager>();
        // Starting at 22.5 with one second per hour, three seconds bring the clock to about 25.5.
        // It passes hours 23, 24 and 25, which are raised as 23, 0 and 1.
        clock._currentTime = 22.5f;
        clock._timePerHour = 1f;
        go.SetActive(true);
        var hours = new List<int>();
        clock.OnHourElapsed += hours.Add;
        var night = new TimeRange(22f, 2f);

        EngineHost.Run(3f);

        Assert.Equal(new[] { 23, 0, 1 }, hours);
        // At 25.5, read as 1.5, the clock is inside the range from 22 to 2, which spans midnight.
        Assert.True(clock.IsTimeWithinRange(night));
        // At 25.5, progress through the four-hour span from 22 to 26 is 3.5 / 4 = 0.875.
        Assert.InRange(clock.GetTimeProgress(22f, 2f, true), 0.8f, 0.9f);
        clock._currentTime = 21f;
        Assert.False(clock.IsTimeWithinRange(night));
        clock._currentTime = 26.5f;
        Assert.False(clock.IsTimeWithinRange(night));
    }

    [Fact]
    public void CurrencyChangesRaiseTheirAmountButLoadingASaveDoesNot()
    {
        NewRun.StartGame();
        EngineHost.Step();
        CurrencyManager purse = GameUtil.CurrencyManager;
        var changes = new List<int>();
        purse.CurrencyChanged += changes.Add;

        // Starting from the new game's zero: +50, then -20 down to 30. Setting 30 again raises
        // nothing, +5 makes 35, and the save keeps 35.
        purse.currency += 50;
        purse.currency -= 20;
        purse.currency = 30;
        purse.currency += 5;
        SaveManager.GetInstance().SaveGame();
        // Dropping to 0 raises -35; loading the save puts 35 back without raising anything.
        purse.currency = 0;
        SaveManager.GetInstance().LoadGameFile(0);

        Assert.Equal(new[] { 50, -20, 5, -35 }, changes);
        Assert.Equal(35, purse.currency);
        var shown = UnityEngine.Object.FindObjectOfType<GlimCollectActivityMessage>();
        // The glim message counts only gains, 50 + 5 = 55; the losses and the load add nothing.
        Assert.Equal(55, shown.currentCount);
    }
}
