// Stand-in for the Unity engine (UnityEngine): Time, advanced by a fixed simulated step each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static int s_FrameCount;
        private static float s_TimeScale = 1f;

        public static float time
        {
            get { return (float)s_Time; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float deltaTime
        {
            get { return s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_FrameCount = 0;
            s_TimeScale = 1f;
        }

        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            // Not capped here; Unity never lets deltaTime exceed Time.maximumDeltaTime.
            s_DeltaTime = step * s_TimeScale;
            s_UnscaledTime += step;
            s_Time += s_DeltaTime;
        }
    }
}
