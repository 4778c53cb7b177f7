// Stand-in for UnityEngine.Application (Unity engine): a standalone player whose data folders lie under
// the temporary folder.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        GameCoreXboxSeries = 36,
        PS5 = 44
    }

    public static class Application
    {
        static string s_PersistentDataPath;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static bool isFocused => true;

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        // The host may point it elsewhere (a test's own folder).
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "UnityPlayer", "persistent");
                }
                Directory.CreateDirectory(s_PersistentDataPath);
                return s_PersistentDataPath;
            }
            set => s_PersistentDataPath = value;
        }

        // Beside the program, as in a Unity build; the host may point it elsewhere.
        public static string streamingAssetsPath { get; set; } = Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets");

        public static bool isQuitting { get; private set; }

        public static void Quit()
        {
            isQuitting = true;
        }

        public static void OpenURL(string url)
        {
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => true;
    }
}
