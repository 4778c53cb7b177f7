// The start: does the Unity player's part and no more. It loads the first scene, built here in code as
// Unity would load it from the scene file (scenes themselves are not written), then steps the frame
// loop for the number of frames given on the command line and lets the scripts log what they do.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const string FirstScene = "Boot";

    // The game's persistent managers, in the order of the first scene's PersistentObjectSpawnManagers.
    public static readonly Type[] PersistentManagers =
    {
        typeof(SceImeDialogManager),
    };

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 && int.TryParse(args[0], out int n) ? n : 600;
        LoadFirstScene();
        EngineHost.Step(frames);
        Console.WriteLine($"Ran {Time.frameCount} frames ({Time.time:0.00} s of game time) in scene '{SceneManager.GetActiveScene().name}'.");
        return 0;
    }

    // Registers the first scene's contents and loads it: a GameObject holding the game's own
    // PersistentObjectSpawnManagers, whose _managers are the persistent managers' prefabs.
    public static void LoadFirstScene()
    {
        SceneManager.RegisterScene(FirstScene, BuildFirstScene);
        SceneManager.LoadScene(FirstScene);
    }

    static void BuildFirstScene()
    {
        var managers = new GameObject[PersistentManagers.Length];
        for (int i = 0; i < managers.Length; i++)
        {
            managers[i] = EngineHost.CreatePrefab(PersistentManagers[i].Name);
            managers[i].AddComponent(PersistentManagers[i]);
        }
        var spawner = new GameObject("PersistentObjectSpawnManagers");
        spawner.SetActive(false);
        spawner.AddComponent<PersistentObjectSpawnManagers>()._managers = managers;
        spawner.SetActive(true);
    }
}
