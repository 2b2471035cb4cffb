// Stand-in for the engine's Application (UnityEngine): scene loading through Engine, the
// platform the code targets (Android), a settable network state, OpenURL logged, the save folder;
// nothing is drawn, so a screenshot is a blank image of the screen's size.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback s_logCallback;
        static readonly List<string> s_levels = new List<string>();
        static string s_persistentDataPath = ".";

        public static string loadedLevelName { get; private set; } = string.Empty;
        public static int loadedLevel { get; private set; }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isLoadingLevel { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; }
        public static string unityVersion { get { return "3.5.7f6"; } }

        /// The device's network state: a setting of the stand-in (reachable unless a test says not).
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// Every URL the game opened, in order.
        public static readonly List<string> OpenedURLs = new List<string>();

        public static string persistentDataPath { get { return s_persistentDataPath; } }
        public static string temporaryCachePath { get { return s_persistentDataPath; } }
        public static string dataPath { get { return Resources.Root; } }

        internal static void Reset(string persistentDataPath)
        {
            s_persistentDataPath = persistentDataPath;
            loadedLevelName = string.Empty;
            loadedLevel = 0;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            OpenedURLs.Clear();
        }

        internal static void SetLoadedLevel(string name)
        {
            if (!s_levels.Contains(name))
            {
                s_levels.Add(name);
            }
            loadedLevelName = name;
            loadedLevel = s_levels.IndexOf(name);
            Time.LevelLoaded();
        }

        public static void LoadLevel(string name)
        {
            Engine.RequestLevel(name, false);
        }

        public static void LoadLevel(int index)
        {
            LoadLevel(s_levels[index]);
        }

        public static void LoadLevelAdditive(string name)
        {
            Engine.RequestLevel(name, true);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.RequestLevel(name, false);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            return Engine.RequestLevel(name, true);
        }

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("[url] " + url);
        }

        /// Writes the screenshot at once, into the save folder when given a bare file name, as the
        /// engine does on a device.
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(s_persistentDataPath, filename);
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
            Debug.Log("[app] screenshot " + path);
        }

        public static void Quit()
        {
            Debug.Log("[app] quit");
            Engine.Quit();
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            s_logCallback = handler;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_logCallback != null)
            {
                s_logCallback(condition, stackTrace, type);
            }
        }
    }
}
