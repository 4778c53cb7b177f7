using System.IO;
using System.Reflection;
using UnityEngine;

// Each test starts as a new run of the player: a reset engine, no save game in memory, no platform chosen
// yet (PlatformManager starts the platform once a process, as Steam's API allows) and an empty save folder.
static class NewRun
{
    static readonly string StreamingAssets = Application.streamingAssetsPath;
    static string s_Saves;

    // keepSaves: the same player run again, its save folder kept.
    public static void Start(bool keepSaves = false)
    {
        EngineHost.Reset();
        typeof(SaveManager).Assembly.GetType("PlatformManager").GetField("s_EverInialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        SaveManager.GetInstance().ResetSaveManager();
        SaveManager.GetInstance().SetCurrentSave(0);
        if (keepSaves)
        {
            return;
        }
        if (s_Saves != null && Directory.Exists(s_Saves))
        {
            Directory.Delete(s_Saves, true);
        }
        s_Saves = Path.Combine(Path.GetTempPath(), "ProgramTests", Path.GetRandomFileName());
        Application.persistentDataPath = s_Saves;
        Application.streamingAssetsPath = StreamingAssets;
    }
}
