// Stand-in for the engine's Time: a frame clock the host steps at a fixed frame time, scaled by timeScale,
// with fixed steps catching up with scaled time.
namespace UnityEngine
{
    public static class Time
    {
        private static double scaledTime;
        private static double fixedClock;
        private static double realTime;
        private static float frameDelta;
        private static bool inFixedStep;

        public static float timeScale { get; set; } = 1;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : frameDelta; }
        }

        public static float unscaledDeltaTime { get; private set; }

        public static float time
        {
            get { return (float)timeAsDouble; }
        }

        public static double timeAsDouble
        {
            get { return inFixedStep ? fixedClock : scaledTime; }
        }

        public static float fixedTime
        {
            get { return (float)fixedClock; }
        }

        /// <summary>
        /// This is the same as time here and is not reset on scene load, unlike Unity, which counts
        /// from the last level load.
        /// </summary>
        public static float timeSinceLevelLoad
        {
            get { return time; }
        }

        /// <summary>
        /// Advances only by the frame times the host passes to BeginFrame, not by wall-clock time
        /// as in Unity.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)realTime; }
        }

        internal static void Reset()
        {
            scaledTime = 0;
            fixedClock = 0;
            realTime = 0;
            frameDelta = 0;
            frameCount = 0;
            timeScale = 1;
            inFixedStep = false;
        }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            realTime += frameTime;
            frameDelta = frameTime * timeScale;
            scaledTime += frameDelta;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0 || fixedClock + fixedDeltaTime > scaledTime + 1e-6)
            {
                return false;
            }
            fixedClock += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedSteps()
        {
            inFixedStep = false;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }
}
