// Stand-in for UnityEngine.Screen, Resolution and QualitySettings: a 1920x1080 full-screen display and the quality levels, as plain state.
// A player keeps the resolution, the full-screen mode and the quality level from one launch to the next in its prefs, under Unity's keys.
using System;

namespace UnityEngine
{
    public struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int refreshRate
        {
            get { return m_RefreshRate; }
            set { m_RefreshRate = value; }
        }

        public override string ToString()
        {
            return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz";
        }
    }

    public sealed class Screen
    {
        private const string kWidth = "Screenmanager Resolution Width";
        private const string kHeight = "Screenmanager Resolution Height";
        private const string kMode = "Screenmanager Fullscreen mode";
        private const int kWindowed = 3;
        private static int sRefreshRate = 60;

        private static int sWidth
        {
            get { return PlayerPrefs.GetInt(kWidth, 1920); }
            set { PlayerPrefs.SetInt(kWidth, value); }
        }

        private static int sHeight
        {
            get { return PlayerPrefs.GetInt(kHeight, 1080); }
            set { PlayerPrefs.SetInt(kHeight, value); }
        }

        public static int width
        {
            get { return sWidth; }
        }

        public static int height
        {
            get { return sHeight; }
        }

        public static float dpi
        {
            // This is fixed at 96, where Unity reports the display's own dpi, or 0 when that is
            // unknown.
            get { return 96f; }
        }

        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt(kMode, 1) != kWindowed; }
            set { PlayerPrefs.SetInt(kMode, value ? 1 : kWindowed); }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = sWidth, height = sHeight, refreshRate = sRefreshRate }; }
        }

        // The display modes on offer: the usual 16:9 and 16:10 sizes, and the current one.
        public static Resolution[] resolutions
        {
            get
            {
                // This is a fixed list of 60 Hz modes, where Unity asks the monitor. A saved size
                // that is not in the list is added as a seventh entry through currentResolution,
                // e.g. 2560x1440.
                int[][] sizes = { new[] { 1280, 720 }, new[] { 1280, 800 }, new[] { 1366, 768 }, new[] { 1600, 900 }, new[] { 1680, 1050 }, new[] { 1920, 1080 } };
                Resolution[] modes = new Resolution[sizes.Length];
                for (int i = 0; i < sizes.Length; i++)
                {
                    modes[i] = new Resolution { width = sizes[i][0], height = sizes[i][1], refreshRate = 60 };
                }
                if (Array.FindIndex(modes, r => r.width == sWidth && r.height == sHeight) < 0)
                {
                    Array.Resize(ref modes, modes.Length + 1);
                    modes[modes.Length - 1] = currentResolution;
                }
                return modes;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen, 0);
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            if (width > 0 && height > 0)
            {
                sWidth = width;
                sHeight = height;
            }
            if (preferredRefreshRate > 0)
            {
                sRefreshRate = preferredRefreshRate;
            }
            fullScreen = fullscreen;
        }
    }

    public sealed class QualitySettings
    {
        private const string kLevel = "UnityGraphicsQuality";
        private static readonly string[] sNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };

        public static string[] names
        {
            get { return (string[])sNames.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return PlayerPrefs.GetInt(kLevel, 0);
        }

        public static void SetQualityLevel(int index)
        {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            // applyExpensiveChanges is ignored and an out-of-range index is dropped without
            // notice. Only the saved level changes, so shadowDistance, vSyncCount and antiAliasing
            // keep their own values, where in Unity a level sets them.
            if (index >= 0 && index < sNames.Length)
            {
                PlayerPrefs.SetInt(kLevel, index);
            }
        }

        public static float shadowDistance { get; set; } = 150f;

        public static int vSyncCount { get; set; } = 1;

        public static int antiAliasing { get; set; }
    }
}
