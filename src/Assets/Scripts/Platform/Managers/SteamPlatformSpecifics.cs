using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System;

#if STEAMWORKS_NET
using Steamworks;

#if UNITY_STANDALONE
public class SteamPlatformSpecifics : IPlatformSpecifics
{
    SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

    private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        UnityEngine.Debug.LogWarning(pchDebugText);
    }

    public bool Initialize()
    {
        if (!Packsize.Test())
        {
            UnityEngine.Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.");
        }

        if (!DllCheck.Test())
        {
            UnityEngine.Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.");
        }

        try
        {
            // If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
            // Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.

            // Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
            // remove steam_appid.txt from the game depot. eg: "(AppId_t)480" or "new AppId_t(480)".
            // See the Valve documentation for more information: https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
            if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid))
            {
                Application.Quit();
                return false;
            }
        }
        catch (System.DllNotFoundException e)
        { // We catch this exception here, as it will be the first occurrence of it.
            UnityEngine.Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e);

            Application.Quit();
            return false;
        }

        if (!SteamAPI.Init())
        {
            PlatformManager.Instance.ReadyToProceed();
            return false;
        }

        SteamUserStats.RequestCurrentStats();
        PlatformManager.Instance.ReadyToProceed();
        return true;
    }

    public void OnFrameLateInitialize()
    {
    }

    public void Enable()
    {
        if (m_SteamAPIWarningMessageHook == null)
        {
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
        }
    }

    public void ShutDown()
    {
        SteamAPI.Shutdown();
    }

    public void Update()
    {
        SteamAPI.RunCallbacks();
    }

    public void AddAchievement(string achievementName)
    {
        SteamUserStats.SetAchievement(achievementName);
        SteamUserStats.StoreStats();
    }

    public void ClearAllAchievements()
    {
        SteamUserStats.ResetAllStats(true);
    }

    public void ClearAchievement(string achievementName)
    {
        SteamUserStats.ClearAchievement(achievementName);
    }

    /// <summary>
    /// Steam rich presence.. set the stringID from locale "RichPresence" presence channel..
    /// </summary>
    /// <param name="stringID"></param>
    public void UpdateRichPresence(string stringID)
    {
        string localizedStringID = string.Format("#{0}", stringID);
        
        UnityEngine.Debug.Log("Updating Steam rich presence to " + localizedStringID);
        SteamFriends.SetRichPresence("steam_display", localizedStringID);
    }

    /// <summary>
    /// Update statistics
    /// </summary>
    /// <param name="stat"></param>
    public void UpdatePlatformStat(GameStatType stat, float optionalData)
    {
        if (stat == GameStatType.NONE)
        {
            return;
        }

        // set the stat to the new value..
        SteamUserStats.SetStat(stat.ToString(), optionalData);
    }

    public void ForceSignOutUser()
    {
        //no work for steam, valve said it is up to the game developper to check for this
    }

    public string GetGamerTag()
    {
        return "ThoraTheViking";
    }

    public void GetGamerPicture(Image image)
    {
    }

    public bool HasActiveUser()
    {
        return true;
    }

    public int GetCurrentUserId()
    {
        // not yet supported for steam?
        return -1;
    }

    public void OpenHelp()
    {
    }

    public string GetBuildId()
    {
        return SteamApps.GetAppBuildId().ToString();
    }

    public void TryConnectUser()
    {
    }

    public void ShowUserProfile()
    {
    }

    public void InitController(Rewired.Player player)
    {
        
    }

    public SaveSystem<T> CreateSaveSystem<T>(string path, string backupPath) where T : new()
    {
        return new SteamSaveSystem<T>(path, backupPath);
    }

    public void InitializeSaveSystem<T>(SaveSystem<T> fileSystem) where T : new()
    {
    }

    public bool IsInitializeAndReadyToUse<T>(SaveSystem<T> saveSystem) where T : new()
    {
        return true;
    }
}
#endif // UNITY_STANDALONE
#endif // STEAMWORKS_NET
