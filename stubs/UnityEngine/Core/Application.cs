// Stand-in for UnityEngine.Application: paths, flags and the log callback of a running player.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string sPersistentDataPath;

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        // True while a host plays a scene as the editor's Play does (the scene opened directly instead of the build's first scene).
        public static bool isEditor { get; set; }

        public static bool isPlaying { get; internal set; } = true;

        public static bool isFocused
        {
            // Always true in this stub, unlike Unity, which reports whether the player window has
            // focus.
            get { return true; }
        }

        public static bool runInBackground { get; set; }

        public static string version { get; set; } = "1.0";

        public static string productName { get; set; } = "Catizens";

        public static string companyName { get; set; } = "";

        public static string unityVersion
        {
            get { return "2021.3"; }
        }

        public static RuntimePlatform platform
        {
            // Always LinuxPlayer here, whatever the host runs on, unlike Unity, which reports the
            // actual platform.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static int targetFrameRate { get; set; } = -1;

        // Unity's per-user data folder; a host may point it elsewhere (tests use a temporary folder).
        public static string persistentDataPath
        {
            get
            {
                if (sPersistentDataPath == null)
                {
                    sPersistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Catizens");
                }
                Directory.CreateDirectory(sPersistentDataPath);
                return sPersistentDataPath;
            }
            set { sPersistentDataPath = value; }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string temporaryCachePath
        {
            get { return Path.GetTempPath(); }
        }

        public static void OpenURL(string url)
        {
            // Only logs the URL, unlike Unity, which opens it in the system browser.
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            Headless.Player.QuitRequested = true;
            quitting?.Invoke();
        }

        public static void Quit(int exitCode)
        {
            // The exit code is ignored here, unlike Unity, which passes it to the process on exit.
            Quit();
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}
