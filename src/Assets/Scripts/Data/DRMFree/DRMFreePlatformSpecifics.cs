/*
 * Implements IPlatformSpecifics for a build with no store backend. Initialization reports
 * readiness immediately. User queries return fixed values. Achievements only show a debug message
 * in dev mode. Saves go through SteamSaveSystem. Most other members do nothing.
 */
using System;
using Rewired;
using UnityEngine.UI;

public class DRMFreePlatformSpecifics : IPlatformSpecifics {
	/// <summary>
	/// ReadyToProceed is called synchronously before returning true, so PlatformManager can
	/// continue without waiting on any later frame.
	/// </summary>
	public bool Initialize() {
		//automatically finished present values initialisation:
		PlatformManager.Instance.ReadyToProceed();
		return true;
	}

	public void OnFrameLateInitialize() { }

	public void Enable() { }

	public void ForceSignOutUser() { }

	public void ShutDown() { }

	public void Update() { }

	public void UpdateRichPresence( string stringID ) { }

	public void UpdatePlatformStat( GameStatType stat, float optionalData ) { }

	public void AddAchievement( string achievementName ) {
		if ( PlatformManager.Instance.isDevMode ) {
			GameUtil.ActivityLog.DebugDisplayMessage( "Achievement: " + achievementName );
		}
	}
	
	public void ClearAllAchievements() { }

	public void ClearAchievement( string achievementName ) { }

	public string GetGamerTag() {
		return "ThoraTheViking";
	}
	public void GetGamerPicture( Image image ) { }
	public bool HasActiveUser()
	{
		return true;
	}
	public int GetCurrentUserId()
	{
		// -1 is returned as the user id without any user lookup.
		return -1;
	}

	public void OpenHelp() { }

	public string GetBuildId() {
		string buildName = "";

		return buildName;
	}

	public void TryConnectUser() {
		throw new NotImplementedException();
	}

	public void ShowUserProfile() {
		throw new NotImplementedException();
	}
	public void InitController( Player player ) { }
	public SaveSystem<T> CreateSaveSystem<T>( string path, string backupPath) where T : new()
	{
		// Saves reuse the Steam save system with the given paths. Nothing extra is initialized,
		// and the save system is reported ready at once.
		return new SteamSaveSystem<T>(path, backupPath);
	}


	public void InitializeSaveSystem<T>(SaveSystem<T> fileSystem) where T : new()
	{
		//Nothing
	}
	
	public bool IsInitializeAndReadyToUse<T>(SaveSystem<T> saveSystem) where T : new()
	{
		return true;
	}
}
