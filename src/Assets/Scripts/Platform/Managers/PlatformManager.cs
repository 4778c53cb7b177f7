using UnityEngine;
using Rewired;
using System.IO;
using UnityEngine.UI;
using GalaxyCSharp.Types;
using UnityEngine.SceneManagement;
using Steamworks;
using DebugExtensions.Logging;
using Rewired.Integration.UnityUI;
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Audio;

/// <summary>
/// This will initialize the steam manager
/// </summary>
[DisallowMultipleComponent]
class PlatformManager : MonoBehaviour
{
    #region Members
    /// <summary>
    /// Steam instance..
    /// </summary>
    private static PlatformManager s_instance;

    /// <summary>
    /// Check if we've attempted to Initialize the SteamAPI.
    /// </summary>
    private static bool s_EverInialized = false;
    
    public delegate void UserChangedHandler();

    /// <summary>
    /// Event for changing any stats or event state
    /// </summary>
    public event UserChangedHandler UserStateChanged;
    #endregion

    #region Properties
    /// <summary>
    /// Platform instance (defaults to Steam)
    /// </summary>
    public static PlatformManager Instance
    {
        // Adding the component runs Awake at once, and Awake sets s_instance, so the new manager
        // is also the registered singleton.
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("PlatformManager");
                PlatformManager manager = go.AddComponent<PlatformManager>();
                return manager;
            }
            else
            {
                return s_instance;
            }
        }
    }

    /// <summary>
    /// Platform name for PC version
    /// </summary>
    public string pcPlatform
    {
        get { return _pcPlatform; }
    }

    /// <summary>
    /// If we have dev mode initialized
    /// </summary>
    public bool isDevMode
    {
        get { return _isDevMode; }
    }
    
    /// <summary>
    /// If we need memory logging
    /// </summary>
    public bool isMemoryLogMode
    {
        get { return _isMemoryLogMode; }
    }
    private bool m_bInitialized;
    /// <summary>
    /// This goes through Instance, so just reading Initialized creates a manager when none exists
    /// yet.
    /// </summary>
    public static bool Initialized
    {
        get
        {
            return Instance.m_bInitialized;
        }
    }
    #endregion

    #region MonoBehaviour Functions
    /// <summary>
    /// The order matters. Duplicates are dropped first, then the platform is chosen from
    /// Platform.info. The locale is loaded before the platform initializes, and s_EverInialized is
    /// set only after the platform reports success.
    /// </summary>
    void Awake()
    {
        // Only one instance of SteamManager at a time!
        if (s_instance != null)
        {
            // OnDestroy runs on this duplicate, but its s_instance check keeps the live manager
            // registered and its platform running.
            DestroyImmediate(gameObject);
            return;
        }
        s_instance = this;
        
        // http://steamworks.github.io
        if (s_EverInialized)
        {
            // This is almost always an error.
            // The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
            // and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
            // You should never call Steamworks functions in your OnDestroy, always use OnApplicationQuit.
            Debug.LogError("Tried to Initialize the SteamAPI twice in one session!");
            // This instance stays registered with m_bInitialized false, so every guarded call on
            // it does nothing.
            return;
        }

        // make sure the objects doesnt get destroyed on next frame...
        DontDestroyOnLoad(gameObject);
        LogExtensions.PlayerLog("INIT: Initializing platform...");
        
        // initialize un default as standalone mode
        _pcPlatform = PLATFORM_DRM_FREE;

        // here we check if there is the "platform.info" file...
        string filePath = Path.Combine(Application.streamingAssetsPath, "Platform.info");
        
        // if the file exists, then we load it, the file tell what platform is used for this build
        if (File.Exists(filePath))
        {
            // platform is undefined since the file will overide it
            _pcPlatform = "";

            // read the data...
            StreamReader reader = new StreamReader(filePath);
            while (!reader.EndOfStream)
            {
                // Mode flags must match exactly, with no trimming. Every other line replaces the
                // platform with its end-trimmed text, so the last such line wins.
                string platformFromFile = reader.ReadLine();
                
                // we also check if the game should be in dev mode
                if (platformFromFile == MODE_DEV)
                {
                    _isDevMode = true;
                }
                else if (platformFromFile == MEMORY_LOG_MODE){
                    _isMemoryLogMode = true;
                }
                else
                {
                    // use the value from the file
                    _pcPlatform = platformFromFile.TrimEnd();
                }
            }
            reader.Close();
        }

        // init the proper platform from the given info
        if (_pcPlatform == PLATFORM_DRM_FREE)
        {
            m_platformSpecifics = new DRMFreePlatformSpecifics();
        }
        else if (_pcPlatform == PLATFORM_GOG)
        {
            m_platformSpecifics = new GOGPlatformSpecifics();
        }
        else if (_pcPlatform == PLATFORM_EPIC)
        {
            m_platformSpecifics = new EpicPlatformSpecifics();
        }
        else if  (_pcPlatform == PLATFORM_UBISOFT)
        {
            m_platformSpecifics = new UplayPlatformSpecifics();
        }
        else if (_pcPlatform == PLATFORM_VELRETRO)
        {
            m_platformSpecifics = new VelretroPlatformSpecifics();
        }
        else
        {
            // STEAM, an empty value and any unknown name all end up here.
            m_platformSpecifics = new SteamPlatformSpecifics();
        }

        // initialize the locales..
        Localization.Initialize();

        // INIT LOCALE!!!
        LogExtensions.PlayerLog("INIT: Initializing locale...");
        // The master locale is used only in dev mode, and only when the settings define one.
        if (isDevMode && Localization.Settings.HasMasterLocale)
        {
            Localization.LoadLocale(Localization.Settings.MasterLocale);
        }
        else
        {
            Localization.LoadLocale(Localization.Settings.DefaultLocale);
        }
        LogExtensions.PlayerLog("INIT: Done initializing locale...");

        // init the platform...
        m_bInitialized = m_platformSpecifics.Initialize();

        // If Initialization failed then return..
        if (!m_bInitialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.");
            // s_EverInialized stays false here, so a later manager is allowed to try again.
            return;
        }
        s_EverInialized = true;
        LogExtensions.PlayerLog("INIT: Done initializing platform...");
    }
    
    /// <summary>
    /// Awake runs before the first OnEnable, so the platform hook is enabled only after a
    /// successful Initialize.
    /// </summary>
    void OnEnable()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }

        if (!m_bInitialized)
        {
            return;
        }

        m_platformSpecifics.Enable();
    }

    // OnApplicationQuit gets called too early to shutdown the SteamAPI.
    // Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
    // Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garuenteed upon Shutdown. Prefer OnApplicationQuit.
    void OnDestroy()
    {
        // Only the registered instance clears the singleton and shuts the platform down.
        if (s_instance != this)
        {
            return;
        }

        s_instance = null;

        if (!m_bInitialized)
        {
            return;
        }

        m_platformSpecifics.ShutDown();
    }

    /// <summary>
    /// Counts Update calls once initialized: 0 and 1 do nothing, 2 runs the late init, and from 3
    /// on the platform updates every frame.
    /// </summary>
    int _lateInitialize = 0;

    void Update()
    {
        if (!m_bInitialized)
        {
            return;
        }

        if (_lateInitialize <= 2)
        {
            if (_lateInitialize == 2)
            {
                m_platformSpecifics.OnFrameLateInitialize();
            }
            _lateInitialize++;
        }
        else
        {
            m_platformSpecifics.Update();
        }
    }
    #endregion
    
    /// <summary>
    /// Update the rich presence..
    /// </summary>
    /// <param name="presenceId"> the string id in locale for the rich presence message..</param>
    public void UpdateRichPresence(string presenceId)
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.UpdateRichPresence(presenceId);
    }

    /// <summary>
    /// Update the stats..
    /// </summary>
    /// <param name="stat"></param>
    public void UpdatePlatformStat(GameStatType stat, float optionalData = 0.0f)
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.UpdatePlatformStat(stat, optionalData);
    }

    /// <summary>
    /// Update achievements..
    /// </summary>
    /// <param name="name">achievement name.</param>
    public void AddAchievement(string name)
    {
        // Logged before the Initialized check, so the message appears even when the platform is
        // not up.
        Debug.Log("Achievement complete: " + name);
        
        if (!Initialized)
        {
            return;
        }

            m_platformSpecifics.AddAchievement(name);
    }

    /// <summary>
    /// Clear achievements..
    /// </summary>
    public void ClearAllAchievements()
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.ClearAllAchievements();
    }

    /// <summary>
    /// Clear specific achievement (useful during development)..
    /// </summary>
    public void ClearAchievement(string achievementName)
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.ClearAchievement(achievementName);
    }

    /// <summary>
    /// Get gamer tag.. for UI
    /// </summary>
    /// <returns></returns>
    public string GetGamerTag()
    {
        if (!Initialized)
        {
            // This is the same fallback tag the Steam and Uplay implementations return.
            return "ThoraTheViking";
        }

        return m_platformSpecifics.GetGamerTag();
    }

    /// <summary>
    /// Set the gamer picture for the given image
    /// </summary>
    /// <param name="image"></param>
    public void GetGamerPicture(Image image)
    {
        if (!Initialized)
        {
            return;
        }
        
        m_platformSpecifics.GetGamerPicture(image);
    }

    /// <summary>
    /// For user management..
    /// (for galaxy..)
    /// </summary>
    public void OnUserStateChanged()
    {
        UserStateChanged?.Invoke();
    }

    /// <summary>
    /// Open the current user profile..
    /// </summary>
    public void ShowUserProfile()
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.ShowUserProfile();
    }

    /// <summary>
    /// Try connect the user with galaxy..
    /// </summary>
    public void TryConnectUser()
    {
        // Unlike the other forwards, this has no Initialized check, so it requires
        // m_platformSpecifics to have been assigned in Awake.
        m_platformSpecifics.TryConnectUser();
    }

    /// <summary>
    /// Call when the current user profile has changed (user is switching)
    /// </summary>
    public void CurrentUserProfileChanged()
    {
        // This fires whether or not the platform initialized.
        UserProfileChanged.Invoke();
    }

    /// <summary>
    /// Callback for when gog user is logging out by force
    /// </summary>
    public void ForceUserSignOut()
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.ForceSignOutUser();
    }

    public ActionDelegate<System.Action> UserProfileChanged = new ActionDelegate<System.Action>();
    private IPlatformSpecifics m_platformSpecifics;

    /// <summary>
    /// Wait until the player's user has actually changed before resetting the save data..
    /// </summary>
    private void ResetSaveOnLevelLoaded()
    {
        UnityEngine.Debug.Log("Resetting Save files");
        // The handler detaches itself before resetting, so one subscription triggers exactly one
        // reset.
        if(_listenLevelChange)
        {
            LevelTransitioner.GetInstance().LeavingLevel -= ResetSaveOnLevelLoaded;
            _listenLevelChange = false;
        }

        SaveManager.GetInstance().ResetSaveManager();
    }

    /// <summary>
    /// We should trigger this when the platform has already checked for user login (to avoid starting the game without user connected)
    /// </summary>
    public void ReadyToProceed()
    {
        LogExtensions.PlayerLog("INIT: Platform ready to proceed...");
        // _enableWhenReady is optional. When it is set, activating it is what lets startup
        // continue past user login.
        if (_enableWhenReady != null)
        {
            _enableWhenReady.SetActive(true);
        }
    }

    /// <summary>
    /// Get an has a user id..
    /// Game is 1ra player only.
    /// </summary>
    /// <returns></returns>
    public bool HasActiveUser()
    {
        if (!Initialized)
        {
            return false;
        }
        return m_platformSpecifics.HasActiveUser();
    }

    /// <summary>
    /// Get the current user id..
    /// </summary>
    /// <returns></returns>
    public int GetCurrentUserId()
    {
        if (!Initialized)
        {
            // -1 means no user id, which is also what Steam and Uplay return.
            return -1;
        }
        return m_platformSpecifics.GetCurrentUserId();
    }

    /// <summary>
    /// Open the helo website..
    /// </summary>
    public void OpenHelp()
    {
        if (!Initialized)
        {
            return;
        }

        m_platformSpecifics.OpenHelp();
    }

    /// <summary>
    /// Returns the platform's build ID..
    /// </summary>
    /// <returns></returns>
    public string GetBuildId()
    {
        if (!Initialized)
        {
            return "";
        }

        return m_platformSpecifics.GetBuildId();
    }

    /// <summary>
    /// initialize the controller with the platform (used for xbox platform)..
    /// </summary>
    /// <param name="player"></param>
    public void InitController(Player player)
    {
        if (!Initialized)
        {
            return;
        }
        m_platformSpecifics.InitController(player);
    }

    public SaveSystem<T> CreateSaveSystem<T>(string path, string backupPath) where T : new()
    {
        // This is not guarded by Initialized either, so it needs a platform instance to have been
        // created.
        return m_platformSpecifics.CreateSaveSystem<T>(path, backupPath);
    }

    public void InitializeSaveSystem<T>(SaveSystem<T> fileSystem) where T : new()
    {
        m_platformSpecifics.InitializeSaveSystem<T>(fileSystem);
    }
    /// <summary>
    /// Awake always overwrites this with DRM_FREE or the value from the file.
    /// </summary>
    private string _pcPlatform = PLATFORM_STEAM;

    private bool _listenLevelChange;
    public GameObject _enableWhenReady;

    public SceneField _startScene;

    private bool _isDevMode = false;
    private bool _isMemoryLogMode = false;

    // all type of platform for windows
    public const string PLATFORM_STEAM = "STEAM";
    public const string PLATFORM_DRM_FREE = "DRM_FREE";
    public const string PLATFORM_UBISOFT = "UPLAY";
    public const string PLATFORM_VELRETRO = "VELRETRO";
    public const string PLATFORM_EPIC = "EPIC";
    public const string PLATFORM_GOG = "GOG";
    public const string MODE_DEV = "DEV";
    public const string MEMORY_LOG_MODE = "LOG_MEMORY";
}
