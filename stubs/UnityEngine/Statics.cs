// Stand-in for Unity's static services: Time, Input, Screen, Application, PlayerPrefs, Resources,
// Debug, Random, Physics and the platform facts, set by the host where a player would set them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The fixed step of one frame, in seconds.</summary>
        public const float FrameStep = 1f / 30f;

        public static float timeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            // deltaTime is always the fixed FrameStep scaled by timeScale, so at timeScale 1 each
            // frame adds 1/30 s to time and at 0.5 it adds 1/60 s, unlike Unity, which measures
            // the real time the frame took.
            deltaTime = FrameStep * timeScale;
            time += deltaTime;
            // Real time also advances by the fixed step each frame, untouched by timeScale, unlike
            // Unity, where realtimeSinceStartup follows the wall clock; after 30 frames it reads 1
            // however fast the host runs them.
            realtimeSinceStartup += FrameStep;
        }
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> releaseAfter = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition;

        /// <summary>The host's key input: down in the next frame, held in the one after, then up.</summary>
        public static void PressKey(KeyCode key)
        {
            held.Add(key);
            down.Add(key);
            releaseAfter[key] = Time.frameCount + 2;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            foreach (KeyValuePair<KeyCode, int> k in new List<KeyValuePair<KeyCode, int>>(releaseAfter))
            {
                if (k.Value > Time.frameCount)
                    continue;
                releaseAfter.Remove(k.Key);
                held.Remove(k.Key);
                up.Add(k.Key);
            }
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        // The host presses no mouse button: its taps and drags go to the EZ GUI controls.
        public static bool GetMouseButtonDown(int button) { return false; }

        public static bool anyKey
        {
            get { return held.Count > 0; }
        }

        /// <summary>A desktop has no touches.</summary>
        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentOutOfRangeException("index", "There are no touches on this platform");
        }
    }

    public enum ScreenOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        AutoRotation
    }

    public static class Screen
    {
        public static int width = 1024;
        public static int height = 768;
        public static float dpi = 96f;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait;
        public static bool autorotateToPortraitUpsideDown;
        public static bool autorotateToLandscapeLeft = true;
        public static bool autorotateToLandscapeRight = true;
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Spanish = 34,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>This stand-in runs as a desktop player.</summary>
        public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground;

        /// <summary>Set when the game calls Quit; the host stops.</summary>
        public static bool quitRequested;

        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name, false);
        }

        public static void LoadLevelAdditive(string name)
        {
            Engine.RequestLoad(name, true);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.RequestLoad(name, false);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            return Engine.RequestLoad(name, true);
        }

        public static void OpenURL(string url)
        {
            // Only prints the address to the console; unlike Unity, nothing is opened.
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("[Quit]");
            quitRequested = true;
        }
    }

    /// <summary>Kept in one file in the folder the host names, so two instances keep apart.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string file;

        public static string Folder
        {
            set
            {
                Directory.CreateDirectory(value);
                file = Path.Combine(value, "PlayerPrefs.txt");
                values = null;
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (file != null && File.Exists(file))
                    {
                        foreach (string line in File.ReadAllLines(file))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                                values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                        }
                    }
                }
                return values;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }

        private static void Set(string key, string value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once, unlike Unity, which writes preferences to
            // disk only on Save or when the application quits.
            Save();
        }

        public static void Save()
        {
            if (file == null)
                return;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in Values)
                lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
            File.WriteAllLines(file, lines);
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, value); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key) { return GetString(key, ""); }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int i;
            return Values.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v;
            float f;
            return Values.TryGetValue(key, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    /// <summary>Text assets come from the Resources folder beside the assemblies; other assets from
    /// the host's asset table.</summary>
    public static class Resources
    {
        private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The host's asset table: a path without extension and its asset.</summary>
        public static readonly Dictionary<string, Func<Object>> Assets = new Dictionary<string, Func<Object>>();
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            Object asset;
            if (!loaded.TryGetValue(path, out asset))
            {
                Func<Object> make;
                if (Assets.TryGetValue(path, out make))
                    asset = make();
                else
                    asset = LoadText(path);
                if (asset != null)
                    loaded[path] = asset;
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object[] LoadAll(string path)
        {
            List<Object> all = new List<Object>();
            string dir = Path.Combine(Folder, path);
            if (Directory.Exists(dir))
            {
                string[] files = Directory.GetFiles(dir);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string f in files)
                    all.Add(Load(path + "/" + Path.GetFileNameWithoutExtension(f)));
            }
            return all.ToArray();
        }

        /// <summary>
        /// Unloads nothing, and assets cached by Load stay cached, unlike Unity, which frees the
        /// assets that nothing references.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        private static TextAsset LoadText(string path)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            if (!Directory.Exists(dir))
                return null;
            foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(f) != Path.GetFileName(path))
                    continue;
                return new TextAsset { name = Path.GetFileName(path), text = Encoding.UTF8.GetString(File.ReadAllBytes(f)) };
            }
            return null;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild = true;

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run draws the same sequence until seed is set, unlike Unity,
        /// which starts from a different seed each run.
        /// </summary>
        private static System.Random rng = new System.Random(0);
        private static int seedValue;

        public static int seed
        {
            get { return seedValue; }
            set
            {
                seedValue = value;
                rng = new System.Random(value);
            }
        }

        public static float value
        {
            // NextDouble stays below 1, so this never returns 1.0, unlike Unity, whose value can
            // be both 0 and 1.
            get { return (float)rng.NextDouble(); }
        }

        /// <summary>The top is excluded, as in Unity.</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }

        public static float Range(float min, float max)
        {
            // Likewise max itself is never returned, while Unity's float Range includes it:
            // Range(0f, 10f) here gives values from 0 up to but not including 10.
            return min + (float)rng.NextDouble() * (max - min);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        /// <summary>The host's pointer: the collider under the pointer, if any.</summary>
        public static Collider PointerHit;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            // The ray is ignored: this reports a hit on PointerHit whenever that collider is set
            // and not destroyed, wherever the ray points, unlike Unity, which tests the ray
            // against the colliders in the scene.
            hitInfo = new RaycastHit();
            if (!PointerHit)
                return false;
            hitInfo.collider = PointerHit;
            return true;
        }
    }

    public static class SystemInfo
    {
        public static string operatingSystem = Environment.OSVersion.ToString();
        public static string graphicsDeviceVersion = "OpenGL 2.1 (stand-in)";
    }

    public static class QualitySettings
    {
        public static int antiAliasing;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = Color.gray;
        public static Color fogColor = Color.gray;
    }

    public static class Handheld
    {
        /// <summary>No movie plays here; it ends at once, as a cancelled one does.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("[Movie] " + path);
            return true;
        }
    }

    public enum FullScreenMovieScalingMode
    {
        None,
        AspectFit,
        AspectFill,
        Fill
    }

    public enum FullScreenMovieControlMode
    {
        Full,
        Minimal,
        CancelOnInput,
        Hidden
    }
}
