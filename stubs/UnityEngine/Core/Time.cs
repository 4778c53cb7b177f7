// Stand-in for UnityEngine.Time (Unity engine): a simulated clock that the frame loop advances, so
// that a run gives the same result every time.
namespace UnityEngine
{
    public static class Time
    {
        static float s_DeltaTime;
        static float s_UnscaledDeltaTime;

        public static float time { get; private set; }

        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_DeltaTime;

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        /// <summary>
        /// Unity smooths this value over recent frames. Here it is just the last frame's scaled
        /// delta, and unlike deltaTime it stays the same inside a fixed step.
        /// </summary>
        public static float smoothDeltaTime => s_DeltaTime;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float fixedTime { get; internal set; }

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static float timeSinceLevelLoad => time - s_LevelLoadTime;

        public static bool inFixedTimeStep { get; internal set; }

        static float s_LevelLoadTime;

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            s_UnscaledDeltaTime = frameTime;
            s_DeltaTime = System.Math.Min(frameTime, maximumDeltaTime) * timeScale;
            time += s_DeltaTime;
            unscaledTime += frameTime;
            realtimeSinceStartup += frameTime;
        }

        internal static void LevelLoaded()
        {
            s_LevelLoadTime = time;
        }

        internal static void ResetClock()
        {
            time = unscaledTime = realtimeSinceStartup = fixedTime = s_LevelLoadTime = 0f;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedTimeStep = false;
        }
    }
}
