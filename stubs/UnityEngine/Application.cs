// Stand-in for the Unity engine: Application, SystemInfo, QualitySettings, Screen, Debug, WWW and their enums.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4,
    }

    public static class Application
    {
        private static string _persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WeaponDatas");

        static Application() => Defaults();

        // Device values are settable, so a test can pose as another device.
        public static RuntimePlatform platform { get; set; }
        public static string version { get; set; }
        public static NetworkReachability internetReachability { get; set; }
        public static int targetFrameRate { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; }

        // Stand-in only: set once Quit has run, for the host loop to stop.
        public static bool HasQuit { get; private set; }

        // Stand-in only: the last URL OpenURL was given.
        public static string LastOpenedURL { get; private set; }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            // Settable only in this stub; in Unity, persistentDataPath is read-only.
            set => _persistentDataPath = value;
        }

        public static string dataPath => AppContext.BaseDirectory;

        internal static void Defaults()
        {
            platform = RuntimePlatform.LinuxPlayer;
            version = "1.0.0";
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
            HasQuit = false;
            LastOpenedURL = null;
        }

        public static void Quit()
        {
            if (HasQuit)
            {
                return;
            }
            HasQuit = true;
            foreach (MonoBehaviour behaviour in EngineLoop.Behaviours().Where(b => b && b.gameObject.activeInHierarchy))
            {
                EngineLoop.Send(behaviour, "OnApplicationQuit");
            }
            // As the engine does on quit.
            PlayerPrefs.Save();
        }

        // No browser or mail client here: the URL is printed.
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
            LastOpenedURL = url;
        }
    }

    public static class SystemInfo
    {
        static SystemInfo() => Defaults();

        public static string deviceModel { get; set; }
        public static string graphicsDeviceName { get; set; }

        internal static void Defaults()
        {
            deviceModel = "Stand-in PC";
            graphicsDeviceName = "Stand-in GPU";
        }
    }

    public static class QualitySettings
    {
        private static int _level;

        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => _level = index;
        /// <summary>
        /// The flag is ignored here and only the index is stored; in Unity the flag decides whether
        /// expensive changes, such as anti-aliasing, are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => _level = index;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 in this stub; Unity reports the actual screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        /// <summary>
        /// The context is dropped here; Unity uses it to link the console entry to that object.
        /// </summary>
        public static void LogError(object message, Object context) => LogError(message);
    }

    public class WWW
    {
        // Form-URL escaping, spaces as '+'.
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
