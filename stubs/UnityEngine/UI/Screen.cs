// Stand-in for UnityEngine.Screen, Resolution, FullScreenMode, QualitySettings and Cursor: a window on a 1920x1080
// 60 Hz display, 1920x1080 until SetResolution sizes it; the window's size and mode are kept in PlayerPrefs across
// launches, as the player keeps them; the other settings are kept and read back.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static int width => PlayerPrefs.GetInt("Screen width", 1920);
        public static int height => PlayerPrefs.GetInt("Screen height", 1080);
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("Screen mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("Screen mode", (int)value);
        }
        /// <summary>The whole window (no notch or rounded corners).</summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        /// <summary>The display's mode, whatever the window's size.</summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>The modes the display offers: its own only.</summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            PlayerPrefs.SetInt("Screen width", width);
            PlayerPrefs.SetInt("Screen height", height);
            fullScreenMode = mode;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
