// Stand-in for UnityEngine's Debug, Application, PlayerPrefs (kept as JSON in the data folder), Resources,
// the inspector attributes and UnityEvent; and for UnityEngine.SceneManagement, whose scenes are built by
// builders that the host registers by build index.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where the log goes; standard error unless a host or test sets it.</summary>
        public static TextWriter Output = Console.Error;
        static void Write(string kind, object message) { Output?.WriteLine($"[{kind}] {message}"); Application.RaiseLog($"{message}", kind); }
        public static void Log(object message) => Write("log", message);
        public static void LogWarning(object message) => Write("warning", message);
        public static void LogError(object message) => Write("error", message);
        public static void LogException(Exception e) => Write("exception", e);
    }

    public static class Application
    {
        static string dataPath_ = Path.Combine(Path.GetTempPath(), "game-data");
        /// <summary>The data folder; the host sets it from --data and tests set their own.</summary>
        public static string persistentDataPath
        {
            get => dataPath_;
            // Unity's persistentDataPath is read-only. Here the setter also creates the folder and
            // drops the cached PlayerPrefs, so the next read loads that folder's PlayerPrefs.json.
            set { dataPath_ = value; Directory.CreateDirectory(value); PlayerPrefs.Reload(); }
        }
        public static bool isEditor => false;
        public static bool hasQuit { get; internal set; }
        public static int targetFrameRate { get; set; } = -1;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace is always passed as an empty string, while Unity can supply one.
        /// LogType.Assert is never raised, because Debug has no assert call that reaches this
        /// method.
        /// </summary>
        internal static void RaiseLog(string message, string kind)
            => logMessageReceived?.Invoke(message, "", kind == "error" ? LogType.Error : kind == "warning" ? LogType.Warning : kind == "exception" ? LogType.Exception : LogType.Log);

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (hasQuit || (wantsToQuit != null && wantsToQuit.GetInvocationList().Any(f => !(bool)f.DynamicInvoke()))) return;
            foreach (Component c in EngineLoop.objects.ToArray().SelectMany(g => g.components).Where(c => c.live)) Messages.Send(c, "OnApplicationQuit", null);
            quitting?.Invoke();
            foreach (GameObject go in EngineLoop.objects.Where(g => g.transform.parent == null).ToArray()) EngineLoop.DestroyNow(go);
            PlayerPrefs.Save();
            hasQuit = true;
        }

        public static readonly List<string> OpenedUrls = new List<string>();
        /// <summary>
        /// Only records the URL and logs it, while Unity opens the URL in the system's browser or
        /// handler.
        /// </summary>
        public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL " + url); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
                return values ??= new Dictionary<string, object>();
            }
        }

        internal static void Reload() => values = null;
        /// <summary>
        /// Every change writes the JSON file at once. Unity keeps changes in memory until
        /// PlayerPrefs.Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }
    }

    /// <summary>Assets that a host or test registered by path; Load gives null for any other path, as Unity does.</summary>
    public static class Resources
    {
        public static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();
        public static Object Load(string path) => Registered.TryGetValue(path, out Object o) ? o : null;
    }

    // ---- attributes ----
    public class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public class SpaceAttribute : PropertyAttribute { public SpaceAttribute(float height = 8) { } }
    public class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : PropertyAttribute { public RangeAttribute(float min, float max) { } }
    public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    public class ColorUsageAttribute : PropertyAttribute { public ColorUsageAttribute(bool showAlpha, bool hdr) { } }
    public class GradientUsageAttribute : PropertyAttribute { public GradientUsageAttribute(bool hdr) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    public sealed class ExecuteAlways : Attribute { }
    public sealed class DisallowMultipleComponent : Attribute { }
    public class DefaultExecutionOrder : Attribute { public int order; public DefaultExecutionOrder(int order) => this.order = order; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type type) => m_Type0 = type;
        public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        readonly List<Delegate> persistent = new List<Delegate>();
        protected void Add(Delegate d) => listeners.Add(d);
        protected void Remove(Delegate d) => listeners.Remove(d);
        protected void Call(params object[] args) { foreach (Delegate d in listeners.ToArray()) d.DynamicInvoke(args); }
        /// <summary>Removes the runtime listeners; as in Unity, those set in the scene (persistent) stay.</summary>
        public void RemoveAllListeners() => listeners.RemoveAll(d => !persistent.Contains(d));
        /// <summary>Host: a listener set in the scene file (a persistent one), e.g. a method of a component.</summary>
        public void AddPersistentListener(Delegate d) { Add(d); persistent.Add(d); }

        /// <summary>A clone keeps listeners on objects (remapped into the clone), not runtime lambdas.</summary>
        internal UnityEventBase CloneFor(Dictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            Serializer.CopyFields(this, copy, map);
            foreach (Delegate d in listeners)
                if (d.Target is Object o)
                {
                    Delegate cloned = map.TryGetValue(o, out object c) ? Delegate.CreateDelegate(d.GetType(), c, d.Method) : d;
                    copy.listeners.Add(cloned);
                    if (persistent.Contains(d)) copy.persistent.Add(cloned);
                }
            return copy;
        }
    }

    [Serializable] public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction a) => Add(a);
        public void RemoveListener(UnityAction a) => Remove(a);
        public void Invoke() => Call();
    }
    [Serializable] public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> a) => Add(a);
        public void RemoveListener(UnityAction<T0> a) => Remove(a);
        public void Invoke(T0 a) => Call(a);
    }
    /// <summary>
    /// This class has no AddListener or RemoveListener, unlike Unity's, so it can only get
    /// listeners through AddPersistentListener.
    /// </summary>
    [Serializable] public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void Invoke(T0 a, T1 b) => Call(a, b);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
        public string path => "Assets/Scenes/" + name + ".unity";
        public static bool operator ==(Scene a, Scene b) => a.buildIndex == b.buildIndex;
        public static bool operator !=(Scene a, Scene b) => !(a == b);
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => buildIndex;
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> builders = new Dictionary<int, (string, Action)>();
        static Scene active = new Scene { buildIndex = -1, name = "" };
        static (int index, AsyncOperation op)? next;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static event UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>The host registers the builder of each scene by build index.</summary>
        public static void Register(int buildIndex, string name, Action build) => builders[buildIndex] = (name, build);

        public static Scene GetActiveScene() => active;
        public static void LoadScene(int buildIndex) => LoadScene(buildIndex, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored, so Additive loads replace the scene like Single ones. The load
        /// waits for LoadPending at the start of the next frame, as Unity's does.
        /// </summary>
        public static void LoadScene(int buildIndex, LoadSceneMode mode) => next = (buildIndex, new AsyncOperation());
        /// <summary>
        /// The mode is ignored here too, and the load only starts when LoadPending runs.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int buildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            next = (buildIndex, op);
            return op;
        }

        /// <summary>Loads the requested scene at the start of the next frame, as the player does.</summary>
        internal static void LoadPending()
        {
            if (next == null || !next.Value.op.allowSceneActivation) return;
            var (index, op) = next.Value;
            next = null;
            LoadNow(index);
            op.Complete();
        }

        public static void LoadNow(int buildIndex)
        {
            if (!builders.TryGetValue(buildIndex, out var scene)) throw new ArgumentException($"Scene {buildIndex} is not in the build");
            Scene old = active;
            EngineLoop.UnloadScene();
            if (old.buildIndex >= 0) sceneUnloaded?.Invoke(old);
            active = new Scene { buildIndex = buildIndex, name = scene.name };
            EngineLoop.BeginBatch();
            try { scene.build(); }
            finally { EngineLoop.EndBatch(); }
            activeSceneChanged?.Invoke(old, active);
            // Always reports Single, since this stub has no additive loading.
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
