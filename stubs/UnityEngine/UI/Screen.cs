// Stand-in for UnityEngine.Screen, Resolution, FullScreenMode, QualitySettings and Cursor: a 1920x1080 window
// whose size and mode SetResolution changes, kept in PlayerPrefs across launches as the player keeps them;
// settings are kept and read back.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        static readonly int[][] sizes =
        {
            new[] { 800, 600 }, new[] { 1024, 768 }, new[] { 1280, 720 }, new[] { 1280, 1024 }, new[] { 1366, 768 },
            new[] { 1600, 900 }, new[] { 1680, 1050 }, new[] { 1920, 1080 },
        };
        public static int width => PlayerPrefs.GetInt("Screen width", 1920);
        public static int height => PlayerPrefs.GetInt("Screen height", 1080);
        public static FullScreenMode fullScreenMode
        {
            get => (FullScreenMode)PlayerPrefs.GetInt("Screen mode", (int)FullScreenMode.FullScreenWindow);
            set => PlayerPrefs.SetInt("Screen mode", (int)value);
        }
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static float dpi => 96;
        public static Rect safeArea => new Rect(0, 0, width, height);
        /// <summary>The display's mode (not the window's), as in Unity.</summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static Resolution[] resolutions
            => System.Array.ConvertAll(sizes, s => new Resolution { width = s[0], height = s[1], refreshRate = 60 });

        public static void SetResolution(int width, int height, bool fullscreen)
            => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        public static void SetResolution(int width, int height, FullScreenMode mode, int preferredRefreshRate = 0)
        {
            PlayerPrefs.SetInt("Screen width", width);
            PlayerPrefs.SetInt("Screen height", height);
            fullScreenMode = mode;
        }
    }

    public static class QualitySettings
    {
        static int level = 2;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1;
        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
