using Rewired;
using UnityEngine.UI;

// GOG's specifics. Galaxy's client is not running here, so Galaxy can't start and no user signs in: as with Steam,
// Initialize lets the game proceed and reports failure, and the PlatformManager falls back; saves stay local files.
public class GOGPlatformSpecifics : IPlatformSpecifics
{
    public bool Initialize()
    {
        PlatformManager.Instance.ReadyToProceed();
        return false;
    }

    public void OnFrameLateInitialize() { }

    public void Enable() { }

    public void ShutDown() { }

    public void Update() { }

    public void UpdateRichPresence(string stringID) { }

    public void UpdatePlatformStat(GameStatType stat, float optionalData) { }

    public void AddAchievement(string achievementName) { }

    public void ClearAllAchievements() { }

    public void ClearAchievement(string achievementName) { }

    public string GetGamerTag() => "ThoraTheViking";

    public void GetGamerPicture(Image image) { }

    public bool HasActiveUser() => false;

    public int GetCurrentUserId() => -1;

    public void OpenHelp() { }

    // Without Galaxy's client the sign-in fails and the user stays signed out; listeners still hear the attempt.
    public void TryConnectUser()
    {
        PlatformManager.Instance.OnUserStateChanged();
    }

    public void ForceSignOutUser()
    {
        PlatformManager.Instance.OnUserStateChanged();
    }

    public string GetBuildId() => "";

    public void ShowUserProfile() { }

    public void InitController(Player player) { }

    public SaveSystem<T> CreateSaveSystem<T>(string path, string backupPath) where T : new()
    {
        return new SteamSaveSystem<T>(path, backupPath);
    }

    public void InitializeSaveSystem<T>(SaveSystem<T> fileSystem) where T : new() { }
}
