// Stand-in for UnityEngine.Time: a simulated clock that the player loop advances by each frame's delta time.
namespace UnityEngine
{
    public static class Time
    {
        private static float sTimeScale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static float timeSinceLevelLoad { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float smoothDeltaTime
        {
            // No smoothing in this stub: it returns deltaTime, while Unity smooths it over recent
            // frames.
            get { return deltaTime; }
        }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return sTimeScale; }
            set { sTimeScale = value < 0f ? 0f : value; }
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * sTimeScale;
            unscaledTime += dt;
            // Grows by the frame's delta here, not by wall-clock time as in Unity.
            realtimeSinceStartup += dt;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void ResetClock()
        {
            frameCount = 0;
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = timeSinceLevelLoad = 0f;
            sTimeScale = 1f;
        }
    }
}
