// Stands in for Unity's application services: platform and folders, screen, log, player prefs and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    public enum ScreenOrientation
    {
        Portrait,
        LandscapeLeft
    }

    public enum DeviceOrientation
    {
        Portrait,
        LandscapeLeft
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    /// A desktop player by default; the host may set the platform, the editor flag and the data folder.
    public static class Application
    {
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDomain.CurrentDomain.FriendlyName);
        public static string dataPath => AppContext.BaseDirectory;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        public static int targetFrameRate { get; set; }
        public static event LogCallback logMessageReceived;

        internal static void Log(string message, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            // Listeners get an empty stack trace here, whereas Unity passes the trace text.
            logMessageReceived?.Invoke(message, string.Empty, type);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This is always true here, whereas Unity reports true only in the editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
        public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
        public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
        public static void LogException(Exception exception) => Application.Log(exception.ToString(), LogType.Exception);
    }

    /// A portrait phone by default; the host may set another.
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
    }

    /// Kept in a file under persistentDataPath.
    public static class PlayerPrefs
    {
        private static string _loadedFrom;
        private static Dictionary<string, int> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, int> Values
        {
            get
            {
                if (_loadedFrom != FilePath)
                {
                    _loadedFrom = FilePath;
                    _values = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                        : new Dictionary<string, int>();
                }
                return _values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key) => Values.TryGetValue(key, out var value) ? value : 0;

        /// <summary>
        /// Each set rewrites the file at once here, whereas Unity keeps values in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "=" + kv.Value));
        }

        public static void DeleteAll()
        {
            Values.Clear();
            File.Delete(FilePath);
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);
    }

    /// Loads Resources/<path>.<ext> under dataPath as a TextAsset, as Unity loads x.png.bytes as "x.png".
    public static class Resources
    {
        public static Object Load(string path)
        {
            var file = Path.Combine(Application.dataPath, "Resources", path);
            var folder = Path.GetDirectoryName(file);
            var match = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(file))
                : null;
            // Every match comes back as a TextAsset here, whatever the file type, where Unity
            // would give the asset's imported type, such as Texture2D.
            return match == null ? null : new TextAsset(File.ReadAllBytes(match)) { name = Path.GetFileName(path) };
        }
    }
}
