// Stand-in for the engine's Time (UnityEngine): simulated, so runs and tests repeat. Each frame
// advances Engine.FrameTime seconds, scaled by timeScale; realtimeSinceStartup is unscaled.
namespace UnityEngine
{
    public static class Time
    {
        static float s_frameDelta;
        static bool s_inFixedStep;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Returns the latest deltaTime with no smoothing, while Unity's smoothDeltaTime is
        /// smoothed over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static float timeScale = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - s_levelLoadTime; } }
        public static float unscaledDeltaTime { get { return s_frameDelta; } }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        static float s_levelLoadTime;

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 0.3333333f;
            timeScale = 1f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
            s_levelLoadTime = 0f;
        }

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            s_frameDelta = unscaled;
            realtimeSinceStartup += unscaled;
            deltaTime = Mathf.Min(unscaled, maximumDeltaTime) * timeScale;
            time += deltaTime;
        }

        internal static void BeginFixedStep()
        {
            if (!s_inFixedStep)
            {
                s_inFixedStep = true;
            }
            fixedTime += fixedDeltaTime;
            deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedSteps(float frameDelta)
        {
            s_inFixedStep = false;
            deltaTime = frameDelta;
        }

        internal static void LevelLoaded()
        {
            s_levelLoadTime = time;
        }
    }
}
