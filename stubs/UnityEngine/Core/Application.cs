// Stand-in for the engine (UnityEngine): Application (paths from the environment, Quit, log events).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var a = logMessageReceived; if (a != null) a(condition, stackTrace, type);
            var b = logMessageReceivedThreaded; if (b != null) b(condition, stackTrace, type);
        }

        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the company and product names; here it is
                // PERSISTENT_DATA_PATH or a fixed folder under the user profile, created on each
                // read.
                var p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "game");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return Engine.IsEditor; } }
        public static string version { get { return "1.0"; } }
        public static RuntimePlatform platform { get { return Engine.Platform; } }
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }

        /// <summary>
        /// Does nothing here, while Unity opens the URL.
        /// </summary>
        public static void OpenURL(string url) { }

        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Lifecycle.ApplicationQuit();
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }
    }
}
