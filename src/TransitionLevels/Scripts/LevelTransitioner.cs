/*
 * Singleton that moves the game from one level to another in a coroutine, one load at a time. It
 * marks loading with a game flag and unloads every open scene not named in _levelsToKeep. It then
 * loads the target, makes it the active scene and finds its LevelSettings. Finally it waits, frame
 * by frame, until every registered additional loader that still exists reports done. Loaders are
 * registered for each load and cleared once all of them are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// Changes the current level: the old level's scenes are unloaded (but _levelsToKeep), the new one is loaded and
// becomes active, then the additional loaders are waited for. Events, in order: LeavingLevel, AfterLevelUnload,
// CurrentLevelChanged, MainLevelReady, BeforeSecondAdditionalLevelLoad, FinalAdditionalLevelLoad, LevelReady.
public class LevelTransitioner : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later instances destroy their whole object, and OnDestroy
    /// clears the field only when the live instance goes.
    /// </summary>
    private static LevelTransitioner _instance;

    public List<SceneField> _levelsToKeep = new List<SceneField>();

    public ActionDelegate<Action> LeavingLevel = new ActionDelegate<Action>();
    public ActionDelegate<Action> AfterLevelUnload = new ActionDelegate<Action>();
    public ActionDelegate<Action> CurrentLevelChanged = new ActionDelegate<Action>();
    public ActionDelegate<Action> MainLevelReady = new ActionDelegate<Action>();
    public ActionDelegate<Action> BeforeSecondAdditionalLevelLoad = new ActionDelegate<Action>();
    public ActionDelegate<Action> FinalAdditionalLevelLoad = new ActionDelegate<Action>();
    public ActionDelegate<Action> LevelReady = new ActionDelegate<Action>();

    private readonly List<IAdditionalLoader> _additionalLoaders = new List<IAdditionalLoader>();
    private LevelSettings _currentLevel;
    private bool _isLoading;
    private bool _isFirstLevelLoaded;

    public bool isLoading => _isLoading;
    public bool isFirstLevelLoaded => _isFirstLevelLoaded;

    public LevelSettings CurrentLevel
    {
        get
        {
            // Outside a load, the current level falls back to a scene search. During a load it
            // stays null until the new level's settings are found.
            if (_currentLevel == null && !_isLoading)
            {
                _currentLevel = FindObjectOfType<LevelSettings>();
            }
            return _currentLevel;
        }
    }

    public static LevelTransitioner GetInstance()
    {
        return _instance;
    }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    public void AddAdditionalLoader(IAdditionalLoader loader)
    {
        if (!_additionalLoaders.Contains(loader))
        {
            _additionalLoaders.Add(loader);
        }
    }

    public void CleanLoadLevel(string level, string transitionName = "")
    {
        // A request made during a load is dropped with a warning, not queued.
        if (_isLoading)
        {
            Debug.LogWarning("LevelTransitioner: already loading a level, " + level + " is not loaded");
            return;
        }
        // Accepts a path or a name, and only the file name without its extension is used, so
        // Assets/Levels/Forest.unity becomes Forest.
        StartCoroutine(LoadLevelRoutine(GetSceneName(level)));
    }

    private IEnumerator LoadLevelRoutine(string level)
    {
        _isLoading = true;
        GameFlagManager.GetInstance()?.AddFlag(GameFlag.TEMP_SCENE_LOADING, true);
        LeavingLevel.Invoke();
        _currentLevel = null;

        List<Scene> toUnload = new List<Scene>();
        bool keepsLevels = false;
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            // Scenes are matched by name. keepsLevels becomes true only if a kept scene is
            // actually open.
            if (_levelsToKeep.Exists(kept => kept != null && GetSceneName(kept) == scene.name))
            {
                keepsLevels = true;
            }
            else
            {
                toUnload.Add(scene);
            }
        }

        // With no kept scene open, the Single load below replaces every scene, so nothing needs
        // unloading first. Otherwise the scenes are unloaded one after another and the new level
        // loads additively.
        if (keepsLevels)
        {
            foreach (Scene scene in toUnload)
            {
                yield return SceneManager.UnloadSceneAsync(scene);
            }
        }
        // Raised before the new level's objects start (a single load unloads the old level as it loads the new one),
        // so that what they ask for in Start is kept for BeforeSecondAdditionalLevelLoad.
        AfterLevelUnload.Invoke();
        yield return SceneManager.LoadSceneAsync(level, keepsLevels ? LoadSceneMode.Additive : LoadSceneMode.Single);

        Scene loaded = SceneManager.GetSceneByName(level);
        // Making the loaded scene active means objects created from now on go into it.
        SceneManager.SetActiveScene(loaded);
        foreach (GameObject root in loaded.GetRootGameObjects())
        {
            // The first root holding a LevelSettings in itself or its children, inactive ones
            // included, gives the current level; if none has one, it stays null.
            _currentLevel = root.GetComponentInChildren<LevelSettings>(true);
            if (_currentLevel != null)
            {
                break;
            }
        }
        CurrentLevelChanged.Invoke();
        MainLevelReady.Invoke();
        BeforeSecondAdditionalLevelLoad.Invoke();

        // Destroyed loaders no longer hold up the wait, which is checked once per frame.
        while (_additionalLoaders.Exists(loader => !IsDestroyed(loader) && !loader.IsAdditionalLoadingDone()))
        {
            yield return null;
        }
        // Loaders must register again for the next load.
        _additionalLoaders.Clear();
        FinalAdditionalLevelLoad.Invoke();

        _isLoading = false;
        _isFirstLevelLoaded = true;
        GameFlagManager.GetInstance()?.RemoveFlag(GameFlag.TEMP_SCENE_LOADING);
        LevelReady.Invoke();
    }

    private static bool IsDestroyed(IAdditionalLoader loader)
    {
        // A destroyed Unity object compares equal to null through Unity's operator even though the
        // reference is not null, so both cases are caught here.
        return loader == null || (loader is UnityEngine.Object unityObject && unityObject == null);
    }

    private static string GetSceneName(string level)
    {
        return Path.GetFileNameWithoutExtension(level);
    }
}
