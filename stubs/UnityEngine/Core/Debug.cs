// Stand-in for UnityEngine.Debug (Unity engine): writes what the scripts log to the console and hands
// each line to the host; drawing does nothing.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        /// <summary>
        /// This is always true here, while Unity gives true only in the Editor or in a development
        /// build.
        /// </summary>
        public static bool isDebugBuild => true;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
            EngineHost.RaiseLogged(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context object is ignored here, while Unity uses it to point at the object from the
        /// Editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }
    }
}
