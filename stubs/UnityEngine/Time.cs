// Stands in for the Unity engine: UnityEngine.Time, advanced by EngineLoop.Frame (simulated time, not the wall clock).
namespace UnityEngine
{
    public sealed class Time
    {
        internal static float timeValue;
        internal static float deltaValue;
        internal static float unscaledTimeValue;
        internal static float unscaledDeltaValue;
        internal static float fixedTimeValue;
        internal static bool inFixedStep;
        static int frames;
        static float scale = 1f;

        public static float time
        {
            get { return inFixedStep ? fixedTimeValue : timeValue; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : deltaValue; }
        }

        public static float unscaledTime
        {
            get { return unscaledTimeValue; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDeltaValue; }
        }

        public static float realtimeSinceStartup
        {
            // Same as unscaledTime here, so it only moves when a frame is advanced; in Unity it is
            // wall-clock time since startup.
            get { return unscaledTimeValue; }
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        public static int frameCount
        {
            get { return frames; }
        }

        internal static void Advance(float dt)
        {
            if (dt < 0f)
                dt = 0f;
            frames++;
            unscaledDeltaValue = dt;
            unscaledTimeValue += dt;
            deltaValue = System.Math.Min(dt, maximumDeltaTime) * scale;
            timeValue += deltaValue;
        }

        internal static void Reset()
        {
            timeValue = deltaValue = unscaledTimeValue = unscaledDeltaValue = fixedTimeValue = 0f;
            inFixedStep = false;
            frames = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
        }
    }
}
