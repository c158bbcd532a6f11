// Stand-in for the Unity engine (UnityEngine): the frame loop (Host) and Time, Input, Screen, Debug, Application, PlayerPrefs, Resources, Random.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    // The host's side of the engine (not a Unity API): scene bookkeeping and the frame loop.
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<GameObject> assets = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<KeyValuePair<Object, double>> delayedDestroy = new List<KeyValuePair<Object, double>>();
        internal static double now;
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static readonly List<string> Log = new List<string>();
        public static bool QuitRequested;

        public static IEnumerable<GameObject> SceneObjects { get { return scene.ToArray(); } }

        public static void Reset()
        {
            foreach (GameObject go in scene.Concat(assets).ToArray())
            {
                if (go.transform.parent == null)
                {
                    Object.DestroyNow(go);
                }
            }
            scene.Clear();
            assets.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            Coroutine.all.Clear();
            Physics.contacts.Clear();
            Application.Reset();
            now = 0;
            Time.frameCount = 0;
            Time.deltaTime = Time.smoothDeltaTime = Time.fixedDeltaTime = 1f / 30f;
            Input.Reset();
            Debug.Errors.Clear();
            Log.Clear();
            QuitRequested = false;
            Random.seed = Environment.TickCount; // a new deal at each start, as on a device
            global::UIManager.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            global::AdMobAndroid.bannerRequests = 0;
        }

        // An asset: never awakened, started or updated, and invisible to Find, raycasts and triggers.
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.MakeAsset();
            return go;
        }

        /// <summary>
        /// FixedUpdate and physics run exactly once per Step whatever dt is; Unity runs FixedUpdate
        /// zero or more times per frame to keep its fixed timestep.
        /// </summary>
        public static void Step(float dt = 1f / 30f)
        {
            foreach (MonoBehaviour b in Components<MonoBehaviour>())
            {
                if (!b.started && b.awoken && b.enabled && b.gameObject.activeFlag && Object.Alive(b))
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e)
                    {
                        b.StartCoroutine(e);
                    }
                }
            }
            now += dt;
            Time.deltaTime = Time.smoothDeltaTime = Time.fixedDeltaTime = dt;
            Time.frameCount++;
            Tick("FixedUpdate");
            Physics.Simulate();
            Tick("Update");
            Coroutine.ResumeAll();
            Tick("LateUpdate");
            foreach (Animation a in Components<Animation>(true))
            {
                a.Tick();
            }
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (now + 1e-6 >= delayedDestroy[i].Value)
                {
                    pendingDestroy.Add(delayedDestroy[i].Key);
                    delayedDestroy.RemoveAt(i);
                }
            }
            FlushDestroys();
            if (Application.pendingLevel != null)
            {
                Application.DoLoad();
                FlushDestroys();
            }
            Input.EndFrame();
        }

        public static void Run(float seconds, float dt = 1f / 30f)
        {
            int frames = (int)Math.Ceiling(seconds / dt - 1e-4);
            for (int i = 0; i < frames; i++)
            {
                Step(dt);
            }
        }

        public static bool RunUntil(Func<bool> cond, float maxSeconds, float dt = 1f / 30f)
        {
            double end = now + maxSeconds;
            while (!cond())
            {
                if (now >= end - 1e-6)
                {
                    return false;
                }
                Step(dt);
            }
            return true;
        }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        internal static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour b in Components<MonoBehaviour>())
            {
                if (b.awoken && Object.Alive(b))
                {
                    Call(b, message, arg);
                }
            }
        }

        private static void Tick(string message)
        {
            foreach (MonoBehaviour b in Components<MonoBehaviour>())
            {
                if (b.started && b.enabled && b.gameObject.activeFlag && Object.Alive(b))
                {
                    Call(b, message);
                }
            }
        }

        private static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    Object.DestroyNow(o);
                }
            }
        }

        // Components of type T on active (or all) scene objects, as a snapshot.
        internal static List<T> Components<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject go in scene.ToArray())
            {
                if (includeInactive || go.activeFlag)
                {
                    foreach (Component c in go.components)
                    {
                        if (c is T t)
                        {
                            list.Add(t);
                        }
                    }
                }
            }
            return list;
        }

        internal static void RunAwake(MonoBehaviour b)
        {
            b.awoken = true;
            Call(b, "Awake");
        }

        // Runs a magic method (public or private, 0 or 1 parameter) if the script declares one.
        internal static object Call(MonoBehaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMethod(b.GetType(), message, -1);
            return m == null ? null : Invoke(m, b, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        // argc -1 accepts 0 or 1 parameters.
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (!methods.TryGetValue(key, out MethodInfo found))
            {
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int n = m.GetParameters().Length;
                        if (m.Name == name && (argc < 0 ? n <= 1 : n == argc))
                        {
                            found = m;
                            break;
                        }
                    }
                }
                methods[key] = found;
            }
            return found;
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Host.now; } }
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float smoothDeltaTime { get; internal set; } = 1f / 30f;
        /// <summary>
        /// Set from each step's dt and not settable by scripts here. In Unity it is a settable
        /// fixed timestep, 0.02 seconds by default, separate from the frame's deltaTime.
        /// </summary>
        public static float fixedDeltaTime { get; internal set; } = 1f / 30f;
        public static int frameCount { get; internal set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;

        public Touch(int fingerId, Vector2 position, TouchPhase phase, Vector2 deltaPosition = default(Vector2))
        {
            this.fingerId = fingerId;
            this.position = position;
            this.phase = phase;
            this.deltaPosition = deltaPosition;
        }
    }

    public static class Input
    {
        private static Touch[] current = new Touch[0];
        public static bool keyHeld;

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static int touchCount { get { return current.Length; } }
        public static bool anyKey { get { return current.Length > 0 || keyHeld; } }

        public static void SetTouches(params Touch[] touches) { current = (Touch[])(touches ?? new Touch[0]).Clone(); }

        // Ended and canceled touches last one frame.
        internal static void EndFrame()
        {
            current = current.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled).ToArray();
        }

        internal static void Reset()
        {
            current = new Touch[0];
            keyHeld = false;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here, with a fixed portrait default; Unity's Screen.width and height are
        /// read-only and report the actual display.
        /// </summary>
        public static int width { get; set; } = 480;
        public static int height { get; set; } = 800;
    }

    public static class Debug
    {
        public static readonly List<string> Errors = new List<string>();

        /// <summary>
        /// Always false here, while Unity returns true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        // Everything goes to standard error; standard output is the host's screen.
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }

        public static void LogError(object message)
        {
            Errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Errors.Add(exception.ToString());
            Console.Error.WriteLine(exception);
        }
    }

    public static class Application
    {
        private static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
        internal static string pendingLevel;

        public static string loadedLevelName { get; private set; } = "";

        public static void RegisterLevel(string name, Action builder) { levels[name] = builder; }
        public static void LoadLevel(string name) { pendingLevel = name; }

        /// <summary>
        /// Only prints the URL and records it in Host.Log; Unity opens it in the device's browser.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
            Host.Log.Add("url " + url);
        }

        /// <summary>
        /// Sends OnApplicationQuit at once and only raises QuitRequested, so nothing stops here;
        /// Unity closes the player.
        /// </summary>
        public static void Quit()
        {
            Host.Broadcast("OnApplicationQuit", null);
            Host.QuitRequested = true;
            Host.Log.Add("quit");
        }

        // End of frame: everything but DontDestroyOnLoad roots and assets goes, then the level's builder runs.
        internal static void DoLoad()
        {
            string name = pendingLevel;
            pendingLevel = null;
            foreach (GameObject go in Host.scene.ToArray())
            {
                if (go.transform.parent == null && !go.persistent)
                {
                    Object.DestroyNow(go);
                }
            }
            loadedLevelName = name;
            if (!levels.TryGetValue(name, out Action builder))
            {
                Debug.LogError("Level '" + name + "' is not registered");
                return;
            }
            try
            {
                builder();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Reset()
        {
            levels.Clear();
            pendingLevel = null;
            loadedLevelName = "";
        }
    }

    // Values are kept typed ("s:", "i:", "f:" prefixes) in a JSON object file when FilePath is set.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> data = new Dictionary<string, string>();
        private static string path;

        public static string FilePath
        {
            get { return path; }
            set
            {
                path = value;
                if (path != null && File.Exists(path))
                {
                    data = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
                }
            }
        }

        public static string GetString(string key, string defaultValue = "") { return Get(key, "s:") ?? defaultValue; }
        public static void SetString(string key, string value) { Set(key, "s:" + value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string v = Get(key, "i:");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v = Get(key, "f:");
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value) { Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture)); }
        public static bool HasKey(string key) { return data.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            data.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            data.Clear();
            Save();
        }

        public static void Save()
        {
            if (path != null)
            {
                File.WriteAllText(path, JsonSerializer.Serialize(data));
            }
        }

        private static string Get(string key, string prefix)
        {
            return data.TryGetValue(key, out string v) && v.StartsWith(prefix) ? v.Substring(2) : null;
        }

        /// <summary>
        /// Every Set, DeleteKey and DeleteAll writes the whole file straight away, and nothing
        /// outlasts the run while FilePath is null. Unity defers the disk write to Save or
        /// quitting.
        /// </summary>
        private static void Set(string key, string value)
        {
            data[key] = value;
            Save();
        }

        internal static void Reset()
        {
            data = new Dictionary<string, string>();
            path = null;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly Type[] artTypes = { typeof(Texture), typeof(Texture2D), typeof(Material), typeof(Mesh), typeof(AudioClip), typeof(AnimationClip) };

        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            if (cache.TryGetValue(key, out Object found) && found)
            {
                return found;
            }
            string name = Path.GetFileName(path);
            // Only .txt and .bytes files become TextAssets here; Unity also loads .json, .xml,
            // .csv and other text extensions as TextAssets.
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string text = Find(path, ".txt", ".bytes");
                found = text == null ? null : new TextAsset(File.ReadAllBytes(text)) { name = name };
            }
            if (found == null && type.IsAssignableFrom(typeof(Texture2D)))
            {
                string image = Find(path, ".png", ".jpg", ".jpeg");
                if (image != null)
                {
                    byte[] b = File.ReadAllBytes(image);
                    bool png = b.Length >= 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
                    found = new Texture2D(png ? BigEndian(b, 16) : 0, png ? BigEndian(b, 20) : 0) { name = name };
                }
            }
            // Art types with no matching file still come back as a blank object here, where Unity
            // returns null for a missing path. A found image gives a Texture2D that carries only
            // its size, read from the PNG header, and a JPEG gives 0 by 0.
            if (found == null && artTypes.Contains(type))
            {
                found = typeof(Texture).IsAssignableFrom(type) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(type);
                found.name = name;
            }
            if (found != null)
            {
                cache[key] = found;
            }
            return found;
        }

        // Like Unity, every folder named Resources (Root and any below it) is searched.
        private static string Find(string path, params string[] extensions)
        {
            IEnumerable<string> roots = Directory.Exists(Root) ? Directory.GetDirectories(Root, "Resources", SearchOption.AllDirectories).Prepend(Root) : new string[0];
            return roots.SelectMany(r => extensions.Select(e => Path.Combine(r, path + e))).FirstOrDefault(File.Exists);
        }

        /// <summary>
        /// Does nothing here; Unity's version unloads assets no longer referenced and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        private static int BigEndian(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }

        internal static void Reset() { cache.Clear(); }
    }

    public static class Random
    {
        /// <summary>
        /// Starts from seed 0 until Host.Reset reseeds it, so use before any Reset repeats the same
        /// numbers; Unity seeds its generator differently at each launch.
        /// </summary>
        private static System.Random rng = new System.Random(0);
        private static int currentSeed;

        public static int seed
        {
            get { return currentSeed; }
            set
            {
                currentSeed = value;
                rng = new System.Random(value);
            }
        }

        public static float value { get { return (float)rng.NextDouble(); } }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }
}
