/*
 * Internal per-platform service contract covering lifecycle calls, rich presence, stats and
 * achievements, user identity and profile, Rewired controller setup, and save system creation.
 */
using Rewired;
using UnityEngine.UI;

internal interface IPlatformSpecifics
{
	/// <summary>
	/// Initialize returns a bool, unlike the other lifecycle calls, which return void.
	/// </summary>
	bool Initialize();

	void OnFrameLateInitialize();

	void Enable();

	void ShutDown();

	void Update();

	void UpdateRichPresence(string stringID);

	void UpdatePlatformStat(GameStatType stat, float optionalData);

	void AddAchievement(string achivementName);

	void ClearAllAchievements();

	void ClearAchievement(string achievementName);

	string GetGamerTag();

	/// <summary>
	/// Fills a passed-in UI Image instead of returning the picture.
	/// </summary>
	void GetGamerPicture(Image image);

	bool HasActiveUser();

	int GetCurrentUserId();

	void OpenHelp();

	void ForceSignOutUser();

	string GetBuildId();

	void TryConnectUser();

	void ShowUserProfile();

	/// <summary>
	/// Takes a Rewired Player to set up that player's controller.
	/// </summary>
	void InitController(Player player);

	/// <summary>
	/// The save data type T must have a parameterless constructor; creation takes both a primary
	/// path and a backup path.
	/// </summary>
	SaveSystem<T> CreateSaveSystem<T>(string path, string backupPath) where T : new();

	void InitializeSaveSystem<T>(SaveSystem<T> fileSystem) where T : new();
}
