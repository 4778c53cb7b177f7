/*
 * Acts as a lazily created singleton that persists numbered save-game slots, a user-info record
 * and an options record through SaveSystem objects from PlatformManager, and also writes
 * timestamped autosave copies to disk. Slots live in a dictionary keyed by index and are created
 * on demand. _currentIndex names the slot used when SaveGame or IsSaveGameReady gets a negative
 * index. Most loads and saves subscribe a private handler to the SaveSystem's completion event
 * before starting; that handler detaches itself and re-raises a public ActionDelegate. Options are
 * loaded by LoadOptionsFile, then InitiateOptions applies them with Rewired bindings and marks
 * them ready, while SaveOptionsFile reads live bindings and mixer volumes back before saving.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Rewired;
using DebugExtensions.Logging;

public class SaveManager
{
    /// <summary>
    /// Created on the first GetInstance call and not cleared anywhere in this class, so every
    /// caller shares one manager.
    /// </summary>
    private static SaveManager _instance;
    private const string USER_INFO_NAME = "USER_INFO";
    private const string BACKUP_USER_INFO_NAME = "USER_INFO_BACKUP";

    private const string SAVE_GAME_NAME = "SF_SAVE_GAME";
    private const string BACKUP_SAVE_GAME_NAME = "SF_SAVE_GAME_BACKUP";
    private const string SAVE_OPTION_NAME = "SAVE_OPTIONS";
    private const string BACKUP_SAVE_OPTIONS_NAME = "SAVE_OPTIONS_BACKUP";

    public float LastSaveTime => _lastSaveTime;

    public static SaveManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = new SaveManager();
        }
        return _instance;
    }

    /// <summary>
    /// Until LoadUserInfo runs this is a Steam-backed system; LoadUserInfo replaces it with the
    /// platform's own object, so handlers attached to this one no longer apply.
    /// </summary>
    private SaveSystem<UserInfo> _userInfo = new SteamSaveSystem<UserInfo>(USER_INFO_NAME, BACKUP_USER_INFO_NAME);
    /// <summary>
    /// Maps slot index to its save system. Entries are added lazily by LoadGameFile, GetSaveGame
    /// and CurrentSaveGame, and ResetSaveManager empties it.
    /// </summary>
    private Dictionary<int, SaveSystem<SaveGame>> _savedGames = new Dictionary<int, SaveSystem<SaveGame>>();
    /// <summary>
    /// GetSaveOptions reads from this initial object until LoadOptionsFile swaps in the
    /// platform-created system.
    /// </summary>
    private SaveSystem<SaveOptions> _savedOptions = new SteamSaveSystem<SaveOptions>(SAVE_GAME_NAME, BACKUP_SAVE_GAME_NAME);
    private int _currentIndex;
    private bool _saveGameReady;
    private bool _userInfoReady;
    private bool _saveOptionsReady;

    public ActionDelegate<Action> UserInfoLoadingComplete = new ActionDelegate<Action>();
    public ActionDelegate<Action> UserInfoSavingComplete = new ActionDelegate<Action>();
    public ActionDelegate<Action> SaveGamesReset = new ActionDelegate<Action>();
    public ActionDelegate<Action<int>> SaveGameLoadingStarted = new ActionDelegate<Action<int>>();
    public ActionDelegate<Action<int>> SaveGameLoadingComplete = new ActionDelegate<Action<int>>();
    public ActionDelegate<Action> OptionsLoadingComplete = new ActionDelegate<Action>();
    public ActionDelegate<Action> CurrentSaveGameChanged = new ActionDelegate<Action>();

    //Triggered each time save() is called
    public ActionDelegate<Action> BeforeSaveGame = new ActionDelegate<Action>();
    /// <summary>
    /// Receives _currentIndex at completion time, so when SaveGame writes another slot without
    /// setAsCurrentIndex, listeners get the current slot's index.
    /// </summary>
    public ActionDelegate<Action<int>> SaveGameSavingComplete = new ActionDelegate<Action<int>>();

    public int SaveCount()
    {
        return _savedGames.Count;
    }
    public void ResetSaveManager()
    {
        // Dropping the slot systems makes later lookups build fresh ones through CreateSaveSystem;
        // the user-info and options systems are kept.
        _savedGames.Clear();
        if (SaveGamesReset != null)
        {
            SaveGamesReset.Invoke();
        }
    }

    public void TriggerBeforeSaveGame()
    {
        BeforeSaveGame.Invoke();
    }

    /// <summary>
    /// Registers only the slot systems present at call time, plus user info and options; slots
    /// created afterwards are not passed to the platform here.
    /// </summary>
    public void InitializeSaveSystem()
    {
        foreach (var item in _savedGames)
        {
            PlatformManager.Instance.InitializeSaveSystem<SaveGame>(item.Value);
        }
        PlatformManager.Instance.InitializeSaveSystem<UserInfo>(_userInfo);
        PlatformManager.Instance.InitializeSaveSystem<SaveOptions>(_savedOptions);
    }

    public void SetCurrentSave(int index)
    {
        // Negative input clamps to slot 0, e.g. -3 becomes 0.
        _currentIndex = index < 0 ? 0 : index;
    }

    /// <summary>
    /// Does nothing while TEMP_DISABLE_SAVING is set; otherwise LastSaveTime is updated even if the
    /// chosen slot has no save system and nothing gets written.
    /// </summary>
    public void SaveGame(int index = -1, bool setAsCurrentIndex = false, bool saveUserInfos = true)
    {
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_SAVING))
            return;

        _lastSaveTime = Time.time;

        // BeforeSaveGame fires before the slot's data is read, so listeners can push live state
        // into the SaveGame that is about to be written.
        TriggerBeforeSaveGame();
        // Example: with _currentIndex 2, SaveGame() writes slot 2; SaveGame(0, true) writes slot 0
        // and makes it current.
        index = index < 0 ? _currentIndex : index;
        if (setAsCurrentIndex)
        {
            _currentIndex = index;
        }

        if (_savedGames.TryGetValue(index, out var saveSystem))
        {
            SaveGame saveGame = saveSystem.GetData();
            if (saveGame != null)
            {
                saveGame.ValidateSaveGameLinks();
            }

            // Subscribing before Save means a completion raised inside Save is still caught;
            // SaveGameSaved removes the handler, so repeated saves do not stack it.
            saveSystem.SavingComplete += SaveGameSaved;
            saveSystem.Save();

            if (saveUserInfos)
            {
                // User info records a summary of this slot and is saved without UserInfoSaved
                // attached, so UserInfoSavingComplete is raised only through SaveUserInfo.
                _userInfo.GetData().UpdateSaveGameInfo(index, saveSystem.GetData());
                _userInfo.Save();
            }
        }
    }

    private void SaveGameSaved(SaveSystem<SaveGame> saveSystem)
    {
        saveSystem.SavingComplete -= SaveGameSaved;
        SaveGameSavingComplete?.Invoke(_currentIndex);
    }

    private void UserInfoSaved(SaveSystem<UserInfo> userInfo)
    {
        userInfo.SavingComplete -= UserInfoSaved;
        UserInfoSavingComplete?.Invoke();
    }

    /// <summary>
    /// Unlike SaveGame and AutoSave, this ignores TEMP_DISABLE_SAVING, leaves LastSaveTime
    /// unchanged and lets write exceptions reach the caller.
    /// </summary>
    public void SaveGameAs(string path)
    {
        TriggerBeforeSaveGame();
        byte[] bytes = DataSerializer.Serialize<SaveGame>(GetInstance().CurrentSaveGame);
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>
    /// Writes a timestamped copy of the current slot under persistentDataPath/AutoSaves. The folder
    /// holds at most 250 non-.meta files after the write.
    /// </summary>
    public void AutoSave(string name)
    {
        if (GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_DISABLE_SAVING))
            return;

        _lastSaveTime = Time.time;

        string saveFolder = System.IO.Path.Combine(Application.persistentDataPath, "AutoSaves");

        if (!Directory.Exists(saveFolder))
        {
            Directory.CreateDirectory(saveFolder);
        }

        List<string> saves = new List<string>(Directory.GetFiles(saveFolder));
        // Paths containing .meta are neither counted toward the limit nor deleted.
        saves = saves.FindAll(p => !p.Contains(".meta"));

        // With 260 files the loop runs i = 0..10, deleting 11 and leaving 249, so the new file
        // makes 250; with exactly 250 it deletes one. Which files go first follows the order
        // Directory.GetFiles returns.
        if (saves.Count >= 250)
        {
            for (int i = 0; i <= saves.Count - 250; i++)
            {
                File.Delete(saves[i]);
            }
        }

        string filename = string.Empty;
        // Names use the 1-based slot number. For slot index 2 on this platform they are
        // timestamp--3.sav, or timestamp--Boss_3.sav when name is Boss; elsewhere they are
        // timestamp_Boss_Slot3.sav, and an empty name gives timestamp__Slot3.sav.
        if (PlatformManager.Instance.pcPlatform == "VELRETRO")
        {
            if (string.IsNullOrEmpty(name))
                filename = Path.Combine(saveFolder, DateTime.Now.ToString("yyyy_MM_dd--HH_mm_ss") + "--" + (CurrentSaveGameIndex + 1) + ".sav");
            else
                filename = Path.Combine(saveFolder, DateTime.Now.ToString("yyyy_MM_dd--HH_mm_ss") + "--" + name + "_" + (CurrentSaveGameIndex + 1) + ".sav");
        }
        else
        {
            filename = Path.Combine(saveFolder, DateTime.Now.ToString("yyyy_MM_dd--HH_mm_ss") + "_" + name + "_Slot" + (CurrentSaveGameIndex + 1) + ".sav");
        }

        byte[] bytes = DataSerializer.Serialize<SaveGame>(GetInstance().CurrentSaveGame);
        // A failed write is only logged. The trimming above has already run by then.
        try
        {
            File.WriteAllBytes(filename, bytes);
        }
        catch (Exception e)
        {
            Debug.LogError("Something went wrong when autosaving! Autosave failed! Make sure you have enough disk space!\n" + e.Message);
        }
    }

    public void SaveUserInfo()
    {
        // Attached before Save so UserInfoSaved can raise UserInfoSavingComplete and then detach
        // itself.
        _userInfo.SavingComplete += UserInfoSaved;
        _userInfo.Save();
    }

    public void LoadUserInfo()
    {
        LogExtensions.PlayerLog("INIT: loading user info file...");
        _userInfo = CreateSaveSystem<UserInfo>(USER_INFO_NAME, BACKUP_USER_INFO_NAME);
        _userInfo.LoadingComplete += OnUserInfoLoadingComplete;
        _userInfo.Load();
    }

    private void OnUserInfoLoadingComplete(SaveSystem<UserInfo> saveSystem)
    {
        LogExtensions.PlayerLog("INIT: User info loaded...");
        _userInfo.LoadingComplete -= OnUserInfoLoadingComplete;
        _userInfoReady = true;
        UserInfoLoadingComplete?.Invoke();
    }

    /// <summary>
    /// forceSaveGame injects data in place of what storage holds. setCurrentIndex false leaves the
    /// current slot alone. registerToCallback false is a quiet pre-load: it raises no
    /// SaveGameLoadingStarted, and on completion it runs none of SaveGameLoaded's validation or
    /// events.
    /// </summary>
    public void LoadGameFile(int index, SaveGame forceSaveGame = null, bool setCurrentIndex = true, bool registerToCallback = true)
    {
        LogExtensions.PlayerLog(registerToCallback ? "INIT: loading game file..." : "INIT: pre-loading game file...");
        if (setCurrentIndex)
        {
            _currentIndex = index;
        }

        SaveSystem<SaveGame> saveSystem;
        // A fresh system is built when the slot has none, or when data is forced, in which case it
        // replaces the slot's existing system.
        if (!_savedGames.ContainsKey(index) || forceSaveGame != null)
        {
            saveSystem = CreateSaveSystem<SaveGame>(SAVE_GAME_NAME + index, BACKUP_SAVE_GAME_NAME + index);

            if (!_savedGames.ContainsKey(index))
            {
                _savedGames.Add(index, saveSystem);
            }
            else
            {
                _savedGames[index] = saveSystem;
            }

            if (forceSaveGame != null)
            {
                _savedGames[index].SetData(forceSaveGame);
            }
        }
        else
        {
            saveSystem = _savedGames[index];
        }

        if (registerToCallback)
        {
            SaveGameLoadingStarted.Invoke(index);
            // Attached before Load so that a completion raised inside Load is not missed.
            saveSystem.LoadingComplete += SaveGameLoaded;
        }

        saveSystem.Load();

        if (forceSaveGame != null)
        {
            // Forced data is set again after Load so it is what the system holds even if Load
            // filled in stored data before returning.
            saveSystem.SetData(forceSaveGame);
        }
    }

    /// <summary>
    /// SAVE BINDINGS AND AUDIOS
    /// </summary>
    public void SaveOptionsFile()
    {
        // Copies the live Rewired bindings of player 0 and, when it exists, player 1, plus the
        // mixer volumes, into the options data, then saves them.
        Player user1 = ReInput.players.GetPlayer(0);
        Player user2 = null;
        if (ReInput.players.Players.Count > 1)
        {
            user2 = ReInput.players.GetPlayer(1);
        }

        // On Switch the joystick fields are left as they were. Elsewhere category 0 and 1 maps go
        // to the plain and UI fields, converted through the first joystick's first template so
        // ApplyJoystickMapping can rebuild them for any joystick. With no joystick or no template,
        // both fields are emptied.
        if (GameUtil.GetPlatformType(false) != PlatformType.SWITCH)
        {

            if (user1.controllers.joystickCount > 0 && user1.controllers.Joysticks[0].templateCount > 0)
            {
                ControllerMap map = user1.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, user1.controllers.Joysticks[0].id, 0);
                GetSaveOptions.joystickXML = map.ToControllerTemplateMap(user1.controllers.Joysticks[0].Templates[0].typeGuid).ToXmlString();

                map = user1.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, user1.controllers.Joysticks[0].id, 1);
                GetSaveOptions.joystickXMLUI = map.ToControllerTemplateMap(user1.controllers.Joysticks[0].Templates[0].typeGuid).ToXmlString();

            }
            else
            {
                GetSaveOptions.joystickXML = string.Empty;
                GetSaveOptions.joystickXMLUI = string.Empty;
            }

            if (user2 != null && user2.controllers.joystickCount > 0 && user2.controllers.Joysticks[0].templateCount > 0)
            {
                ControllerMap map = user2.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, user2.controllers.Joysticks[0].id, 0);
                GetSaveOptions.joystickXMLPlayer2 = map.ToControllerTemplateMap(user2.controllers.Joysticks[0].Templates[0].typeGuid).ToXmlString();

                map = user2.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, user2.controllers.Joysticks[0].id, 1);
                GetSaveOptions.joystickXMLPlayer2UI = map.ToControllerTemplateMap(user2.controllers.Joysticks[0].Templates[0].typeGuid).ToXmlString();
            }
            else
            {
                GetSaveOptions.joystickXMLPlayer2 = string.Empty;
                GetSaveOptions.joystickXMLPlayer2UI = string.Empty;
            }
        }
        // On consoles every keyboard and mouse field is emptied. Otherwise a null map keeps the
        // previously stored string, and only missing gameplay keyboard maps are logged.
        if (!GameUtil.IsConsole())
        {
            ControllerMap map = user1.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 0);

            if (map != null)
            {
                GetSaveOptions.keyboardXML = (map as KeyboardMap).ToXmlString();
            }
            else
            {
                Debug.LogError("Player 1 keyboardMap is null");
            }

            map = user1.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, 0);
            if (map != null)
            {
                GetSaveOptions.mouseXML = (map as MouseMap).ToXmlString();
            }

            // new keyboard map for UI
            map = user1.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 1);

            if (map != null)
            {
                GetSaveOptions.keyboardXMLUI = (map as KeyboardMap).ToXmlString();
            }

            if (user2 != null)
            {
                map = user2.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 0);

                if (map != null)
                {
                    GetSaveOptions.keyboardXMLPlayer2 = (map as KeyboardMap).ToXmlString();
                }
                else
                {
                    Debug.LogError("Player 2 keyboardMap is null");
                }

                map = user2.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, 0);
                if (map != null)
                {
                    GetSaveOptions.mouseXMLPlayer2 = (map as MouseMap).ToXmlString();
                }

                // new keyboard map for UI
                map = user2.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, 1);

                if (map != null)
                {
                    GetSaveOptions.keyboardXMLPlayer2UI = (map as KeyboardMap).ToXmlString();
                }
            }
        }
        else
        {
            GetSaveOptions.keyboardXML = "";
            GetSaveOptions.mouseXML = "";
            GetSaveOptions.keyboardXMLPlayer2 = "";
            GetSaveOptions.mouseXMLPlayer2 = "";
            GetSaveOptions.keyboardXMLUI = "";
            GetSaveOptions.keyboardXMLPlayer2UI = "";
        }

        // Each mixer parameter is read back and converted with ConvertAudioVolumeToFloat; the
        // SubtitleVolume parameter feeds VoiceoversVolume.
        float v = 0f;
        GameUtil.audioMusic.audioMixer.GetFloat("MasterVolume", out v);
        GetSaveOptions.masterVolume = SaveOptions.ConvertAudioVolumeToFloat(v);

        GameUtil.audioMusic.audioMixer.GetFloat("MusicVolume", out v);
        GetSaveOptions.musicVolume = SaveOptions.ConvertAudioVolumeToFloat(v);

        GameUtil.audioMusic.audioMixer.GetFloat("SFXVolume", out v);
        GetSaveOptions.SFXVolume = SaveOptions.ConvertAudioVolumeToFloat(v);

        GameUtil.audioMusic.audioMixer.GetFloat("AmbienceVolume", out v);
        GetSaveOptions.AmbienceVolume = SaveOptions.ConvertAudioVolumeToFloat(v);

        GameUtil.audioMusic.audioMixer.GetFloat("SubtitleVolume", out v);
        GetSaveOptions.VoiceoversVolume = SaveOptions.ConvertAudioVolumeToFloat(v);

        SaveOptionsData();
    }
    /// <summary>
    /// PlayerPrefs is flushed as well, except on consoles.
    /// </summary>
    public void SaveOptionsData()
    {
        _savedOptions.Save();
        if (!GameUtil.IsConsole())
        {
            PlayerPrefs.Save();
        }
    }

    public void LoadOptionsFile()
    {
        LogExtensions.PlayerLog("INIT: loading option file...");
        // OptionLoaded prepares the data, but AreSaveOptionsReady stays false until
        // InitiateOptions finishes.
        _savedOptions = CreateSaveSystem<SaveOptions>(SAVE_OPTION_NAME, BACKUP_SAVE_OPTIONS_NAME);
        _savedOptions.LoadingComplete += OptionLoaded;
        _savedOptions.Load();
    }

    /// <summary>
    /// Each stored XML is parsed once per connected joystick and converted for that joystick.
    /// Player id 0 reads the first player's fields, any other id the second player's. If both
    /// strings are empty, PlatformManager.InitController sets up the player. A non-empty string
    /// counts as applied even when no joystick is connected.
    /// </summary>
    public void ApplyJoystickMapping(int playerId)
    {
        Player user = ReInput.players.GetPlayer(playerId);
        string xml = playerId == 0 ? GetSaveOptions.joystickXML : GetSaveOptions.joystickXMLPlayer2;
        string xmlUI = playerId == 0 ? GetSaveOptions.joystickXMLUI : GetSaveOptions.joystickXMLPlayer2UI;

        bool mapAdded = false;
        bool mapAddedUI = false;
        if (xml != "" && xml != string.Empty && xml != null)
        {
            foreach (Joystick joystick in user.controllers.Joysticks)
            {
                ControllerTemplateMap xmlMap = ControllerTemplateMap.FromXml(xml);
                if (xmlMap != null)
                {
                    user.controllers.maps.AddMap(joystick, xmlMap.ToControllerMap(joystick));
                }
            }

            mapAdded = true;
        }
        if (xmlUI != "" && xmlUI != null && xmlUI != string.Empty)
        {
            foreach (Joystick joystick in user.controllers.Joysticks)
            {
                ControllerTemplateMap xmlMap = ControllerTemplateMap.FromXml(xmlUI);
                if (xmlMap != null)
                {
                    user.controllers.maps.AddMap(joystick, xmlMap.ToControllerMap(joystick));
                }
            }

            mapAddedUI = true;
        }
        if (!mapAdded && !mapAddedUI)
        {
            PlatformManager.Instance.InitController(user);
        }
    }

    /// <summary>
    /// Adds the stored gameplay and UI keyboard maps and the mouse map, then removes keyboard maps
    /// chosen by the stored layout.
    /// </summary>
    private void ApplyKeyboardMapping(int playerId)
    {
        //APPLY LAYOUT OPTIONS
        Player user = ReInput.players.GetPlayer(playerId);

        string xml = playerId == 0 ? GetSaveOptions.keyboardXML : GetSaveOptions.keyboardXMLPlayer2;
        string xmlUI = playerId == 0 ? GetSaveOptions.keyboardXMLUI : GetSaveOptions.keyboardXMLPlayer2UI;
        string xmlMouse = playerId == 0 ? GetSaveOptions.mouseXML : GetSaveOptions.mouseXMLPlayer2;

        KeyboardLayoutType layout = playerId == 0 ? GetSaveOptions.keyboardLayout : GetSaveOptions.keyboardLayoutPlayer2;

        if (xml != "" && xml != string.Empty)
        {
            user.controllers.maps.AddMapFromXml(ControllerType.Keyboard, 0, xml);
        }
        if (xmlUI != "" && xmlUI != string.Empty)
        {
            user.controllers.maps.AddMapFromXml(ControllerType.Keyboard, 0, xmlUI);
        }

        // The layout's enum value is used as a Rewired layout id; if the player has no category 0
        // keyboard map with that id, the removals below are chosen by DEFAULT instead.
        if (user.controllers.maps.GetMap(ControllerType.Keyboard, 0, 0, (int)layout) == null)
        {
            layout = KeyboardLayoutType.DEFAULT;
        }

        // AZERTY removes categories 0 and 1 for layout ids 0 and 1, and DVORAK does so for layout
        // ids 0 and 2. Any other layout keeps all keyboard maps.
        if (layout == KeyboardLayoutType.AZERTY)
        {
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 0);
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 0);
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 1);
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 1);
        }
        else if (layout == KeyboardLayoutType.DVORAK)
        {
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 0);
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 0);
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 0, 2);
            user.controllers.maps.RemoveMap(ControllerType.Keyboard, 0, 1, 2);
        }

        if (xmlMouse != "" && xmlMouse != string.Empty)
        {
            user.controllers.maps.AddMapFromXml(ControllerType.Mouse, 0, xmlMouse);
        }
    }

    /// <summary>
    /// Detaches itself, lets the options object set itself up, then raises OptionsLoadingComplete.
    /// </summary>
    private void OptionLoaded(SaveSystem<SaveOptions> saveSystem)
    {
        LogExtensions.PlayerLog("INIT: Options loaded...");
        _savedOptions.LoadingComplete -= OptionLoaded;
        _savedOptions.GetData().SetupOptionsFile();
        OptionsLoadingComplete.Invoke();
    }

    private void SaveGameLoaded(SaveSystem<SaveGame> saveSystem)
    {
        LogExtensions.PlayerLog("INIT: Save game loaded...");
        saveSystem.LoadingComplete -= SaveGameLoaded;
        // Finding this exact system object in the dictionary lets a pre-loaded slot report its own
        // index. If the slot's system has since been replaced, _currentIndex is reported.
        int loadedIndex = _currentIndex;
        foreach (var item in _savedGames)
        {
            if (item.Value == saveSystem)
            {
                loadedIndex = item.Key;
                break;
            }
        }
        // Validation runs before both events, so listeners always see validated data.
        saveSystem.GetData().ValidateSaveGame();
        CurrentSaveGameChanged.SafeInvoke();
        SaveGameLoadingComplete.Invoke(loadedIndex);
    }

    /// <summary>
    /// Applies language, video, audio and input-source options, then controller assignment and
    /// bindings; AreSaveOptionsReady becomes true only when a run reaches the end.
    /// </summary>
    public void InitiateOptions()
    {
        GetSaveOptions.UpdateLanguage();
        GetSaveOptions.ApplyVideoSettings(GetSaveOptions.hasSavedVideoOptions);
        GetSaveOptions.ApplyAudioSettings();
        GetSaveOptions.ApplyInputSourceSettings();

        //getting player(s)
        Player user1;
        Player user2 = null;
        // If Rewired throws on GetPlayer(0), bindings are skipped and options stay not ready.
        try
        {
            user1 = ReInput.players.GetPlayer(0);
        }
        catch (System.Exception)
        {
            Debug.Log("Rewired is not initialized yet, can't load custom bindings");
            return;
        }

        if (ReInput.players.Players.Count > 1)
        {
            user2 = ReInput.players.GetPlayer(1);
        }

        //mapping controllers
        if (GetSaveOptions._playersControllersBinding != null && GetSaveOptions._playersControllersBinding.Count > 0)
        {
            List<Joystick> joystickList = new List<Joystick>();

            foreach (var item in ReInput.controllers.Joysticks)
            {
                joystickList.Add(item);
            }

            //search for saved controllers
            for (int i = 0; i < GetSaveOptions._playersControllersBinding.Count; i++)
            {
                Player player = user1;
                if (i == 1)
                {
                    player = user2;
                }

                if (player != null)
                {
                    SaveOptions.PlayerControllersBinding binding = GetSaveOptions._playersControllersBinding[i];

                    if (binding._hasKeyboard)
                    {
                        player.controllers.AddController(ReInput.controllers.Keyboard, true);
                    }
                    if (binding._hasMouse)
                    {
                        player.controllers.AddController(ReInput.controllers.Mouse, true);
                    }

                    if (joystickList.Count > 0)
                    {
                        // Joysticks are matched by hardware type GUID. A match leaves the pool, so
                        // two entries with the same GUID claim two separate devices.
                        var joystick = joystickList.Find(p => p.hardwareTypeGuid == binding._joystick);
                        if (joystick != null )
                        {
                            player.controllers.AddController(joystick, true);
                            joystickList.Remove(joystick);
                        }
                    }
                }
            }

            //join remaining controllers
            if (joystickList.Count > 0)
            {

                // Unmatched joysticks: the first goes to player 0, the second to player 1 when
                // present, and any further ones to player 0.
                int n = 0;
                foreach (var item in joystickList)
                {
                    Player player = user1;
                    if (n == 1)
                    {
                        player = user2;
                    }
                    if (player != null)
                    {
                        player.controllers.AddController(item, true);
                    }

                    //keep count
                    n++;
                }
            }
        }

        // Stored bindings apply only when bindingVersion is 21. Any other value stamps 21, empties
        // the gameplay keyboard and mouse XML and all joystick XML for both players, and reloads
        // Rewired defaults for every player. The joystick calls then find no XML and fall back to
        // InitController.
        if (GetSaveOptions.bindingVersion == 21)
        {
            ApplyKeyboardMapping(0);
            ApplyJoystickMapping(0);
            if (user2 != null)
            {
                ApplyKeyboardMapping(1);
                ApplyJoystickMapping(1);
            }
        }
        else
        {
            GetSaveOptions.bindingVersion = 21;
            GetSaveOptions.keyboardXML = "";
            GetSaveOptions.mouseXML = "";
            GetSaveOptions.keyboardXMLPlayer2 = "";
            GetSaveOptions.mouseXMLPlayer2 = "";
            GetSaveOptions.joystickXML = "";
            GetSaveOptions.joystickXMLPlayer2 = "";
            GetSaveOptions.joystickXMLUI = "";
            GetSaveOptions.joystickXMLPlayer2UI = "";

            foreach (Player player in ReInput.players.Players)
            {
                player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
            }
            ApplyJoystickMapping(0);
            ApplyJoystickMapping(1);
        }

        _saveOptionsReady = true;
    }

    /// <summary>
    /// The loading events wrap the clear with _currentIndex so listeners refresh as they would
    /// after a load; an unknown index only raises the events.
    /// </summary>
    public void ClearSaveFile(int index)
    {
        SaveGameLoadingStarted.Invoke(_currentIndex);
        if (_savedGames.ContainsKey(index))
        {
            _savedGames[index].ClearData();

        }
        CurrentSaveGameChanged.SafeInvoke();
        SaveGameLoadingComplete.Invoke(_currentIndex);
    }

    /// <summary>
    /// An unseen slot gets a save system registered without Load being called, and that system's
    /// data is returned.
    /// </summary>
    public SaveGame GetSaveGame(int index)
    {
        if (!_savedGames.ContainsKey(index))
        {
            SaveSystem<SaveGame> system = CreateSaveSystem<SaveGame>(SAVE_GAME_NAME + index, BACKUP_SAVE_GAME_NAME + index);
            _savedGames.Add(index, system);
        }
        return _savedGames[index].GetData();
    }

    /// <summary>
    /// For a known slot the data is replaced and SaveGameLoaded runs at once. For an unknown slot
    /// LoadGameFile forces the data, leaves the current slot unchanged, and raises the events when
    /// loading completes.
    /// </summary>
    public void SetSaveGame(int index, SaveGame saveGame)
    {
        Debug.Log($"[FLOW] Game exists: {_savedGames.ContainsKey(index)}");
        if (_savedGames.ContainsKey(index))
        {
            SaveGameLoadingStarted.Invoke(index);
            _savedGames[index].SetData(saveGame);
            SaveGameLoaded(_savedGames[index]);
        }
        else
        {
            LoadGameFile(index, saveGame, false);
        }
    }

    public SaveGame CurrentSaveGame
    {
        get
        {
            // Reading the current save registers a system for _currentIndex if none exists,
            // without loading it.
            if (!_savedGames.ContainsKey(_currentIndex))
            {
                SaveSystem<SaveGame> system = CreateSaveSystem<SaveGame>(SAVE_GAME_NAME + _currentIndex, BACKUP_SAVE_GAME_NAME + _currentIndex);
                _savedGames.Add(_currentIndex, system);
            }
            if (_savedGames.ContainsKey(_currentIndex))
            {
                return _savedGames[_currentIndex].GetData();
            }
            return null;
        }
    }
    private SaveSystem<T> CreateSaveSystem<T>(string path, string backupPath) where T : new()
    {
        return PlatformManager.Instance.CreateSaveSystem<T>(path, backupPath);
    }

    public int CurrentSaveGameIndex => _currentIndex;
    public SaveOptions GetSaveOptions => _savedOptions.GetData();
    public UserInfo GetUserInfoData => _userInfo.GetData();
    public SaveSystem<UserInfo> GetUserInfo => _userInfo;
    public bool IsSaveGameReady(int index = -1)
    {
        // A negative index means the current slot; a slot with no save system reports false.
        index = index < 0 ? _currentIndex : index;
        if (!_savedGames.ContainsKey(index))
            return false;

        return _savedGames[index].IsReady;
    }
    public bool AreSaveOptionsReady => _saveOptionsReady;
    /// <summary>
    /// True while the current slot or the options are saving; user-info saves are not counted.
    /// </summary>
    public bool IsSavingGame => (_savedGames.ContainsKey(_currentIndex) && _savedGames[_currentIndex].IsSaving()) || _savedOptions.IsSaving();

    private float _lastPausedTime = 0f;
    private float _lastSaveTime;

    #region Time player
    public void SaveRealPlayedTime()
    {
        // The first call with no mark only sets one. Example: a mark at 100 s and a call at 160 s
        // add 60 to the current save, then move the mark to 160.
        if (_lastPausedTime > 0f)
        {
            CurrentSaveGame._realPlayedTime += (Time.time - _lastPausedTime);
        }
        SetLastPausedTime();
    }

    public void SetLastPausedTime()
    {
        _lastPausedTime = Time.time;
    }
    #endregion
}
