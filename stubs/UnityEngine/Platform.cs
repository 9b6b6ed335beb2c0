// Stand-in for the Unity engine's platform parts: Input (set by the host), Application (the data
// folder from the setting UNITY_PERSISTENT_DATA_PATH; URLs and Quit are printed), PlayerPrefs
// (kept in a file there), Screen (size from UNITY_SCREEN_SIZE, "1080x1920" by default),
// QualitySettings, Debug, GUI, and the attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Escape, Space, Return }

    public static class Input
    {
        public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static HashSet<string> buttonsDown = new HashSet<string>();
        public static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode _key) => keysDown.Contains(_key);
        public static bool GetButtonDown(string _name) => buttonsDown.Contains(_name);
        /// <summary>
        /// An axis name that was never set gives 0 in this stub, while Unity throws for an axis
        /// missing from its input settings.
        /// </summary>
        public static float GetAxis(string _name) => axes.TryGetValue(_name, out float v) ? v : 0;

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
        }
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool isQuitRequested;

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(persistentDataPath, "cache")).FullName;

        public static void OpenURL(string _url) => Debug.Log("[url] " + _url);

        public static void Quit()
        {
            isQuitRequested = true;
            Debug.Log("[quit]");
        }
    }

    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        static Dictionary<string, string> Values()
        {
            if (loadedFrom != FilePath)
            {
                loadedFrom = FilePath;
                values = File.Exists(FilePath) ? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
            }
            return values;
        }

        public static int GetInt(string _key, int _default = 0) => Values().TryGetValue(_key, out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : _default;

        /// <summary>
        /// Each call rewrites the whole file at once, while Unity holds values in memory until
        /// PlayerPrefs.Save or quitting.
        /// </summary>
        public static void SetInt(string _key, int _value)
        {
            Values()[_key] = _value.ToString(CultureInfo.InvariantCulture);
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Screen
    {
        static string[] Size => (Environment.GetEnvironmentVariable("UNITY_SCREEN_SIZE") ?? "1080x1920").Split('x');
        public static int width => int.Parse(Size[0]);
        public static int height => int.Parse(Size[1]);
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public static class Debug
    {
        public static Action<string> output = Console.WriteLine;

        public static void Log(object _message) => output(_message?.ToString());
        public static void LogError(object _message) => output("ERROR: " + _message);
        /// <summary>
        /// Draws nothing here, unlike Unity, which shows the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 _start, Vector3 _dir, Color _color) { }
    }

    public enum TextAnchor { UpperLeft, UpperRight }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        public static string lastLabel;

        /// <summary>
        /// Only records the text and ignores rect and style, while Unity draws the label.
        /// </summary>
        public static void Label(Rect _rect, string _text, GUIStyle _style) => lastLabel = _text;
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string _header) { }
    }

    public class SerializeField : Attribute { }
}
