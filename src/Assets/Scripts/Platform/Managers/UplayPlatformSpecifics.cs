#if Uplay
using Uplay;

#if UNITY_STANDALONE
using UnityEngine;
using UnityEngine.UI;

public class UplayPlatformSpecifics : IPlatformSpecifics
{
    const int UPLAY_APPLICATION_ID = 0;

    public bool Initialize()
    {
        if (NativeMethods.UPLAY_Start((uint)UPLAY_APPLICATION_ID, 0) != EResult.UPLAY_OK)
        {
            Application.Quit();
        }
        else
        {
            PlatformManager.Instance.ReadyToProceed();
        }

        return true;
    }

    public void OnFrameLateInitialize()
    {
    }

    public void Enable()
    {
    }

    public void ForceSignOutUser()
    {
        //no work
    }

    public void ShutDown()
    {
        NativeMethods.UPLAY_Quit();
    }

    public void Update()
    {
        NativeMethods.UPLAY_Update();
    }

    public void UpdateRichPresence(string stringID)
    {
        // Not supported feature by uplay
    }

    public void UpdatePlatformStat(GameStatType stat, float optionalData)
    {
        // Not supported feature by uplay
    }

    public void AddAchievement(string achievementName)
    {
    }

    public void ClearAllAchievements()
    {
    }

    public void ClearAchievement(string achievementName)
    {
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
        return -1;
    }

    public void OpenHelp()
    {
    }

    public string GetBuildId()
    {
        return "1.0.0";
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
#endif // Uplay
