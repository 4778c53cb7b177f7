using System;
using System.IO;
using System.Reflection;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

// Each test starts as a new run of the player: a reset engine, a new save manager, no platform chosen
// yet (PlatformManager starts the platform once a process, as Steam's API allows), no pause screen, player
// input state or time modifiers kept from the last run, and an empty save folder.
static class NewRun
{
    /// <summary>
    /// Read when the class is first used; each fresh start puts the path back, since tests
    /// overwrite it.
    /// </summary>
    static readonly string StreamingAssets = Application.streamingAssetsPath;
    static string s_Saves;

    // keepSaves: the same player run again, its save folder kept.
    public static void Start(bool keepSaves = false)
    {
        EngineHost.Reset();
        // Cleared so the platform starts again in this run.
        typeof(SaveManager).Assembly.GetType("PlatformManager").GetField("s_EverInialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        // The singletons are cleared so the new run creates its own.
        typeof(SaveManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(PauseScreen).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(GameUtil).GetField("_playerInput", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((System.Collections.IList)typeof(GameUtil).GetField("_timeModifiers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        // Returns before the folder and paths are touched, so both stay as the last run left them.
        if (keepSaves)
        {
            return;
        }
        // The last run's folder is deleted only on a fresh start; before the first one there is
        // none.
        if (s_Saves != null && Directory.Exists(s_Saves))
        {
            Directory.Delete(s_Saves, true);
        }
        s_Saves = Path.Combine(Path.GetTempPath(), "ProgramTests", Path.GetRandomFileName());
        Application.persistentDataPath = s_Saves;
        Application.streamingAssetsPath = StreamingAssets;
    }

    // The start as a player meets it: boot, the start menu, then the players' UI submit on the first save
    // slot, whose new game (or saved game, continued) loads the first game level.
    public static void StartGame()
    {
        StartMenu();
        ReInput.Host.SetButton(0, "UISubmit", true);
        EngineHost.Step();
        ReInput.Host.SetButton(0, "UISubmit", false);
        StepUntil(() => InLevel(Levels.FirstLevel));
    }

    // The start up to its start menu: the options and saves loaded, the main menu shown.
    public static void StartMenu()
    {
        Program.LoadFirstScene();
        StepUntil(() => InLevel(GameLevel.START_MENU));
    }

    public static bool InLevel(string level) => SceneManager.GetActiveScene().name == level && !LevelTransitioner.GetInstance().isLoading;

    static void StepUntil(Func<bool> done)
    {
        // At most 600 frames; on timeout nothing fails here, the caller's assertions do. One more
        // frame always follows.
        for (int frame = 0; frame < 600 && !done(); frame++)
        {
            EngineHost.Step();
        }
        EngineHost.Step();
    }
}
