// Stand-in for Unity's UnityEngine.Time: the frame loop (Engine) advances it by a fixed step.
namespace UnityEngine
{
    public static partial class Time
    {
        private static double scaledTime;
        private static double realTime;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)scaledTime;
        public static float unscaledTime => (float)realTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static double ScaledTimePrecise => scaledTime;
        internal static double RealTimePrecise => realTime;

        internal static void Advance(float frameDelta)
        {
            frameCount++;
            unscaledDeltaTime = frameDelta;
            // Nothing caps the step here, unlike Unity, which limits deltaTime to
            // Time.maximumDeltaTime.
            deltaTime = frameDelta * timeScale;
            realTime += frameDelta;
            scaledTime += deltaTime;
        }

        internal static void SetDeltaTime(float value) => deltaTime = value;

        internal static void Reset()
        {
            scaledTime = 0;
            realTime = 0;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }
}
