/* Stand-in for Unity's Time: game time, advanced by the stand-in's frame driver (UnityEngine.StandIn.Engine.Frame). */
namespace UnityEngine
{
    public static class Time
    {
        private static float levelLoadTime;

        /// <summary>Scaled seconds that the current frame advanced game time by.</summary>
        public static float deltaTime { get; private set; }

        /// <summary>Seconds that the current frame lasted, before Time.timeScale.</summary>
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>Scaled seconds since the start.</summary>
        public static float time { get; private set; }

        public static float timeSinceLevelLoad => time - levelLoadTime;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void MarkLevelLoaded()
        {
            levelLoadTime = time;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = levelLoadTime = 0f;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
