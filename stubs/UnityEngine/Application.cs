// Stands in for the Unity engine: Application (a desktop player whose dataPath is the project's src/ folder),
// RuntimePlatform, SystemLanguage and SystemInfo.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer,
        OSXWebPlayer,
        WindowsWebPlayer,
        IPhonePlayer,
        Android,
        WebGLPlayer
    }

    public enum SystemLanguage
    {
        Belarusian,
        English,
        Russian,
        Ukrainian
    }

    public sealed class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string projectRoot;

        // Every Debug.Log/LogWarning/LogError/LogException, including the exceptions that the frame loop logs.
        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
                handler(condition, stackTrace, type);
        }

        // The folder that holds Game.sln, found from the current folder or the program's folder.
        internal static string ProjectRoot
        {
            get
            {
                if (projectRoot == null)
                {
                    foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    {
                        for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        {
                            if (File.Exists(Path.Combine(d.FullName, "Game.sln")))
                            {
                                projectRoot = d.FullName;
                                return projectRoot;
                            }
                        }
                    }
                    projectRoot = Directory.GetCurrentDirectory();
                }
                return projectRoot;
            }
        }

        public static string dataPath
        {
            get { return Path.Combine(ProjectRoot, "src"); }
        }

        public static string streamingAssetsPath
        {
            get { return dataPath + "/StreamingAssets"; }
        }

        // A folder of the player's own under the user's folder.
        public static string persistentDataPath
        {
            get
            {
                string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(home))
                    home = Path.GetTempPath();
                string path = Path.Combine(home, "game-standin");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return RuntimePlatform.WindowsPlayer;
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>
        /// Always false here, as in a built player; Unity gives true when running in the Editor.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>
        /// Always false here, even where Unity would report a phone or tablet.
        /// </summary>
        public static bool isMobilePlatform
        {
            get { return false; }
        }

        /// <summary>
        /// Any language other than these three gives English here, whereas Unity names the actual
        /// language (German gives SystemLanguage.German).
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "ru": return SystemLanguage.Russian;
                    case "uk": return SystemLanguage.Ukrainian;
                    case "be": return SystemLanguage.Belarusian;
                    default: return SystemLanguage.English;
                }
            }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Only logs the url; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        // Runs script in a web page; a desktop player has none.
        public static void ExternalEval(string script)
        {
            Debug.Log("Application.ExternalEval: " + script);
        }

        public static void Quit()
        {
            EngineLoop.Quit();
        }

        public static void LoadLevel(int index)
        {
            EngineLoop.LoadLevel(index);
        }
    }

    public sealed class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        // In megabytes.
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }
    }
}
