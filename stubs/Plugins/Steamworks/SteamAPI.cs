// Stand-in for Steamworks.NET (Steamworks): answers as when the Steam client is not running; SteamAPI.Init fails
// and every call after it does nothing and reports failure.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);

        readonly uint m_AppId;

        AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public static class Packsize
    {
        public static bool Test() => true;
    }

    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        public static bool Init() => false;

        public static void Shutdown()
        {
        }

        public static void RunCallbacks()
        {
        }
    }

    public static class SteamClient
    {
        /// <summary>
        /// The hook is dropped in this stub, so it is never called; Steamworks.NET hands it to the
        /// Steam client, which calls it with warnings.
        /// </summary>
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamApps
    {
        public static int GetAppBuildId() => 0;
    }

    public static class SteamFriends
    {
        public static bool SetRichPresence(string pchKey, string pchValue) => false;
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;

        public static bool SetAchievement(string pchName) => false;

        public static bool ClearAchievement(string pchName) => false;

        public static bool StoreStats() => false;

        public static bool ResetAllStats(bool bAchievementsToo) => false;

        public static bool SetStat(string pchName, float fData) => false;
    }
}
