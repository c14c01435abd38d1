// Stand-in for the Unity player loop (not a Unity type): lifecycle messages in Unity's order, Time,
// Destroy delays, end-of-frame destruction and scene loading. The host (example/) and the tests
// drive it with Step/Run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Component> pending = new List<Component>();
        static readonly List<(double at, Action action)> delays = new List<(double, Action)>();
        static int deferDepth;
        static bool initialized;
        static float fixedAccumulator;
        internal static bool creatingAsset;

        /// <summary>Called every frame before the scripts' Update (audio clocks, tweens and other stand-ins).</summary>
        public static event Action PreUpdate;
        /// <summary>Called every frame after LateUpdate.</summary>
        public static event Action PostLateUpdate;
        public const float FrameTime = 1f / 60f;

        /// <summary>Sets the data folder and, once per process, runs every [RuntimeInitializeOnLoadMethod].</summary>
        public static void Init(string dataPath, params Assembly[] gameAssemblies)
        {
            if (dataPath != null) Application.persistentDataPath = dataPath;
            if (initialized) return;
            initialized = true;
            foreach (Assembly asm in gameAssemblies)
                foreach (Type t in SafeTypes(asm))
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0)
                            m.Invoke(null, null);
        }
        static IEnumerable<Type> SafeTypes(Assembly a) { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } }

        /// <summary>Creates an asset (a prefab) rather than a scene object: it is never active and its clones are.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            creatingAsset = true;
            try { return new GameObject(name, components); }
            finally { creatingAsset = false; }
        }

        /// <summary>Runs the player loop for the given seconds of real time in fixed frames.</summary>
        public static void Run(float seconds)
        {
            // Rounds to whole 1/60 s frames with at least one, so 0.1 s runs 6 frames, and it
            // stops early once Application.hasQuit is set.
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !Application.hasQuit; i++) Step(FrameTime);
        }

        public static void Step(float dt)
        {
            SceneManagement.SceneManager.LoadPending();
            Time.Advance(dt);
            PreUpdate?.Invoke();
            foreach (MonoBehaviour mb in Live().OfType<MonoBehaviour>().Where(m => !m.started).ToArray())
                if (mb.live && !mb.started && !destroyQueue.Contains(mb) && !destroyQueue.Contains(mb.gameObject)) { mb.started = true; Messages.Send(mb, "Start", null); } // destroyed before its first frame: never started, as in Unity
            // No maximumDeltaTime cap, unlike Unity. At 1/60 s frames with 0.02 s fixed steps,
            // frame 1 runs no FixedUpdate, and frame 2 (0.0333 accumulated) runs one and carries
            // 0.0133 over.
            for (fixedAccumulator += Time.deltaTime; fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0; fixedAccumulator -= Time.fixedDeltaTime)
                Call("FixedUpdate");
            Call("Update");
            Coroutines.Tick(false);
            RunDelays();
            Call("LateUpdate");
            PostLateUpdate?.Invoke();
            Coroutines.Tick(true);
            FlushDestroyed();
        }

        static void Call(string message)
        {
            foreach (Component c in Live().ToArray())
                if (c.live && c.started | !(c is MonoBehaviour) && Messages.Has(c, message)) Messages.Send(c, message, null);
        }

        static IEnumerable<Component> Live()
            => objects.ToArray().SelectMany(g => g.components).Where(c => c.live).OrderBy(Order).ThenBy(c => c.id);
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(Component c)
        {
            Type t = c.GetType();
            if (!orders.TryGetValue(t, out int order)) orders[t] = order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (deferDepth > 0) { if (!pending.Contains(c)) pending.Add(c); return; }
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken) { c.awoken = true; Messages.Send(c, "Awake", null); }
            if (c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.live && (!(c is Behaviour b) || b.enabled))
            {
                c.live = true;
                Messages.Send(c, "OnEnable", null);
            }
        }

        /// <summary>Holds Awake/OnEnable back until the whole batch (a scene or a clone) is built.</summary>
        public static void BeginBatch() => deferDepth++;
        public static void EndBatch()
        {
            if (--deferDepth > 0) return;
            while (pending.Count > 0)
            {
                Component[] batch = pending.OrderBy(Order).ToArray();
                pending.Clear();
                foreach (Component c in batch) Activate(c);
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject g in go.Walk(true).ToArray())
                foreach (Component c in g.components.ToArray())
                {
                    if (nowActive) { if (g.activeInHierarchy) Activate(c); }
                    else if (!g.activeInHierarchy)
                    {
                        pending.Remove(c);
                        if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
                        if (c.live) { c.live = false; Messages.Send(c, "OnDisable", null); }
                    }
                }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (value) Activate(b);
            else if (b.live) { b.live = false; Messages.Send(b, "OnDisable", null); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                    go.destroyed = true;
                    go.transform.parent?.children.Remove(go.transform);
                    objects.Remove(go);
                    break;
                case Transform t: DestroyNow(t.gameObject); break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Messages.Send(so, "OnDisable", null);
                    Messages.Send(so, "OnDestroy", null);
                    so.destroyed = true;
                    assets.Remove(so);
                    break;
                default: obj.destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
            if (c.live) { c.live = false; Messages.Send(c, "OnDisable", null); }
            if (c.awoken) Messages.Send(c, "OnDestroy", null);
            c.destroyed = true;
            pending.Remove(c);
        }

        static void FlushDestroyed()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        /// <summary>Destroys every scene object that is not kept across loads (a scene change).</summary>
        internal static void UnloadScene()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad && !g.isAsset).ToArray())
                DestroyNow(go);
        }

        /// <summary>Destroys everything but prefab assets (registered once per process) and resets the clock (for tests that start over).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.isAsset).ToArray()) DestroyNow(go);
            foreach (ScriptableObject so in assets.ToArray()) DestroyNow(so);
            destroyQueue.Clear(); delays.Clear(); pending.Clear();
            Coroutines.Clear();
            Time.Reset();
            Application.hasQuit = false;
        }

        // ---- delays (Destroy with a time, Lean Pool's delayed Despawn) ----
        internal static void Delay(float seconds, Action action) => delays.Add((Time.timeAsDouble + seconds, action));
        static void RunDelays()
        {
            foreach (var d in delays.ToArray())
                if (Time.timeAsDouble >= d.at - 1e-6 && delays.Remove(d)) d.action();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static float deltaTime { get; private set; }
        public static double unscaledTimeAsDouble { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// The loop's unscaled time, not the wall clock as in Unity, so realtime waits only pass as
        /// Step is called.
        /// </summary>
        public static double realtimeSinceStartupAsDouble => unscaledTimeAsDouble;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTimeAsDouble += dt;
            // deltaTime is dt times timeScale with no upper clamp, unlike Unity, which limits it
            // by maximumDeltaTime.
            deltaTime = dt * timeScale;
            timeAsDouble += deltaTime;
            time = (float)timeAsDouble;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = 0;
            timeAsDouble = unscaledTimeAsDouble = 0;
            frameCount = 0;
            timeScale = 1;
        }
    }
}
