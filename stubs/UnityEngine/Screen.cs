// Stand-in for the Unity engine (UnityEngine): Screen, Display and resolutions (a fixed list; SetResolution is recorded and printed).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Always reports 1080 here; Unity reports the display's native height.
    /// </summary>
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value
        {
            get { return denominator == 0 ? 0 : (double)numerator / denominator; }
        }
    }

    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public RefreshRate refreshRateRatio { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRateRatio.value + "Hz";
        }
    }

    public sealed class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }
    }

    public static class Screen
    {
        private static readonly Resolution[] s_Resolutions =
        {
            Make(1280, 720, 60), Make(1920, 1080, 60), Make(1920, 1080, 144), Make(2560, 1440, 60)
        };

        private static Resolution s_Current;

        static Screen()
        {
            Reset();
        }

        private static Resolution Make(int width, int height, uint hz)
        {
            return new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = hz, denominator = 1 } };
        }

        internal static void Reset()
        {
            s_Current = Make(1920, 1080, 60);
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        public static Resolution[] resolutions
        {
            get { return (Resolution[])s_Resolutions.Clone(); }
        }

        public static Resolution currentResolution
        {
            get { return s_Current; }
        }

        public static int width
        {
            get { return s_Current.width; }
        }

        public static int height
        {
            get { return s_Current.height; }
        }

        public static FullScreenMode fullScreenMode { get; set; }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, RefreshRate preferredRefreshRate)
        {
            // Applied at once here; Unity changes the resolution only once the current frame has
            // finished.
            s_Current = new Resolution { width = width, height = height, refreshRateRatio = preferredRefreshRate };
            fullScreenMode = fullscreenMode;
            Console.Out.WriteLine("Screen.SetResolution: " + s_Current + " " + fullscreenMode);
        }
    }
}
