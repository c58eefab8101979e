// Stand-in for the Unity engine's player loop: the host that runs frames, scene loads, lifecycle
// messages, coroutines, invokes, destruction, Instantiate and the main-thread synchronization context.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host side of the engine stand-in: what the start program and the tests drive.</summary>
    public static class Engine
    {
        class SceneInfo { public string name; }
        class Timer { public MonoBehaviour mb; public string method; public float at, repeat; }
        class Pending { public Object obj; public float at; }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<Pending> destroyQueue = new List<Pending>();
        static readonly List<(string name, Action build)> sceneBuilders = new List<(string, Action)>();
        static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static readonly MainThreadContext context = new MainThreadContext();
        static (int index, LoadSceneMode mode)? pendingLoad;
        static int deferDepth, nextSceneHandle = 1, activeScene, inFlight;
        static bool buildingAsset;

        /// <summary>Seconds of game time each frame lasts.</summary>
        public static float frameTime = 0.02f;
        /// <summary>Every line logged, printed or opened, in order.</summary>
        public static readonly List<string> output = new List<string>();
        /// <summary>Whether log lines are also written to the console.</summary>
        public static bool echo;
        public static bool quitRequested;
        /// <summary>Raised by Reset, so that the other stand-ins drop their own state too.</summary>
        public static event Action resetting;

        internal static int NewObjectScene => buildingAsset ? Scene.AssetHandle : activeScene;
        internal static Scene ActiveScene => new Scene(activeScene);
        internal static string SceneName(int handle) => scenes.TryGetValue(handle, out var s) ? s.name : handle == Scene.DontDestroyHandle ? "DontDestroyOnLoad" : "";

        public static void Print(string line)
        {
            lock (output) output.Add(line);
            if (echo) Console.WriteLine(line);
        }

        // ---- host API ----

        /// <summary>Registers what a scene holds; the build index follows the order of registration.</summary>
        public static void RegisterScene(string name, Action build) => sceneBuilders.Add((name, build));

        /// <summary>Makes an object that Resources.Load finds under this path.</summary>
        public static void RegisterResource(string path, Object asset) => resources[path] = asset;
        internal static Object FindResource(string path) => resources.TryGetValue(path, out var o) ? o : null;

        /// <summary>Builds a prefab: objects made inside stay out of every scene and get no messages.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            buildingAsset = true;
            try
            {
                var go = new GameObject(name);
                build?.Invoke(go);
                return go;
            }
            finally { buildingAsset = false; }
        }

        /// <summary>Runs the action with Awake/OnEnable held back until it is done, as a scene's objects load.</summary>
        public static void Build(Action action)
        {
            deferDepth++;
            try { action(); }
            finally { if (--deferDepth == 0) SyncAll(); }
        }

        /// <summary>Forgets every object, scene, timer and resource: a fresh engine.</summary>
        public static void Reset()
        {
            foreach (var mb in behaviours) mb.destroyed = true;
            foreach (var go in objects) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); timers.Clear(); destroyQueue.Clear();
            sceneBuilders.Clear(); scenes.Clear(); resources.Clear();
            lock (output) output.Clear();
            pendingLoad = null; deferDepth = 0; activeScene = 0; quitRequested = false;
            while (context.queue.TryDequeue(out _)) { }
            Time.Reset();
            Input.Reset();
            SceneManager.ClearHandlers();
            Application.openedURLs.Clear();
            resetting?.Invoke();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            context.thread = Thread.CurrentThread;
            var waitUntil = DateTime.UtcNow.AddSeconds(20);
            // Frames here wait up to 20 seconds of real time while outside operations are in
            // flight and nothing has been posted yet, unlike Unity, which never holds a frame back
            // for outside work.
            while (Volatile.Read(ref inFlight) > 0 && context.queue.IsEmpty && DateTime.UtcNow < waitUntil)
                context.signal.WaitOne(20);
            // Each frame here advances game time by the fixed frameTime, unlike Unity, where
            // deltaTime follows the real time the frame took.
            Time.Advance(frameTime);
            if (pendingLoad != null)
            {
                var load = pendingLoad.Value;
                pendingLoad = null;
                DoLoad(load.index, load.mode);
            }
            context.Drain();
            foreach (var mb in Live())
            {
                if (mb.awoken && !mb.started && mb.isActiveAndEnabled && !Doomed(mb))
                {
                    mb.started = true;
                    var r = Message(mb, "Start");
                    if (r is IEnumerator e) StartCoroutine(mb, e, null);
                }
            }
            // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it zero or
            // more times per frame to keep pace with the fixed timestep.
            foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "FixedUpdate");
            foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "Update");
            RunTimers();
            RunCoroutines(false);
            foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Message(mb, "LateUpdate");
            foreach (var cam in LiveObjects<Camera>(false).ToList())
            {
                // each camera renders: its scripts get OnPreRender before and OnPostRender after (nothing is drawn)
                var mbs = cam.go.components.OfType<MonoBehaviour>().Where(m => m.started && m.isActiveAndEnabled).ToList();
                foreach (var mb in mbs) Message(mb, "OnPreRender");
                foreach (var mb in mbs) Message(mb, "OnPostRender");
            }
            RunCoroutines(true);
            // Objects due for destruction are destroyed here only after the cameras' OnPostRender
            // and the end-of-frame coroutines, unlike Unity, which destroys them after the update
            // loop but before rendering.
            foreach (var p in destroyQueue.Where(p => p.at <= Time.time).ToList())
            {
                destroyQueue.Remove(p);
                if (p.obj) DestroyNow(p.obj);
            }
            Input.EndFrame();
        }

        public static void Steps(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs frames for this much game time.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - frameTime / 2) Step();
        }

        /// <summary>Runs frames until the condition holds; false if it didn't within the game time given.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds = 30)
        {
            float end = Time.time + seconds;
            while (!condition())
            {
                if (Time.time >= end) return false;
                Step();
            }
            return true;
        }

        /// <summary>Delivers OnTriggerEnter/OnTriggerExit between two objects, as the physics engine would.</summary>
        public static void Trigger(string message, Collider a, Collider b)
        {
            if (a.gameObject.activeInHierarchy && b.gameObject.activeInHierarchy)
            {
                a.gameObject.SendMessage(message, b, SendMessageOptions.DontRequireReceiver);
                b.gameObject.SendMessage(message, a, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>An outside operation (a web request) began: frames wait for it rather than race ahead.</summary>
        public static void BeginExternal() => Interlocked.Increment(ref inFlight);
        public static void EndExternal(Action onMainThread)
        {
            context.Post(_ => onMainThread(), null);
            Interlocked.Decrement(ref inFlight);
            context.signal.Set();
        }

        // ---- object registry ----

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            if (c is Transform && go.components.Count == 0) go.components.Add(c);
            else if (!(c is Transform)) go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        static IEnumerable<MonoBehaviour> Live() => behaviours.Where(b => !b.destroyed).ToList();

        internal static IEnumerable<GameObject> RootObjects() =>
            objects.Where(g => !g.destroyed && g.transform.parent == null && g.sceneHandle != Scene.AssetHandle).ToList();

        internal static IEnumerable<T> LiveObjects<T>(bool includeInactive) where T : Object
        {
            foreach (var go in objects.Where(g => !g.destroyed && g.transform.root.gameObject.sceneHandle != Scene.AssetHandle).ToList())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T t) yield return t;
                foreach (var c in go.components.OfType<T>().ToList())
                    if (includeInactive || !(c is Behaviour b) || b.enabled) yield return c;
            }
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy) yield break;
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var g in Subtree(child.gameObject, includeInactive)) yield return g;
        }

        // ---- lifecycle ----

        static bool IsAsset(GameObject go) => go.transform.root.gameObject.sceneHandle == Scene.AssetHandle;

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb && deferDepth == 0 && !IsAsset(c.go) && c.go.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Message(mb, "Awake");
            }
            if (mb.enabled_ && !mb.enabledCalled && !mb.destroyed && mb.go.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Message(mb, "OnEnable");
            }
        }

        static void SyncAll()
        {
            foreach (var mb in Live())
                if (!IsAsset(mb.go) && mb.go.activeInHierarchy && (!mb.awoken || mb.enabled_ && !mb.enabledCalled)) Wake(mb);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (IsAsset(go)) return;
            var mbs = Subtree(go, true).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (var mb in mbs)
            {
                if (mb.destroyed) continue;
                if (nowActive)
                {
                    if (deferDepth == 0 && mb.go.activeInHierarchy) Wake(mb);
                }
                else if (!mb.go.activeInHierarchy)
                {
                    foreach (var c in mb.coroutines.ToList()) c.Stop();
                    SendDisable(mb);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool value)
        {
            if (!(b is MonoBehaviour mb) || deferDepth > 0 || IsAsset(b.go)) return;
            if (value) Wake(mb);
            else SendDisable(mb);
        }

        static void SendDisable(MonoBehaviour mb)
        {
            if (!mb.enabledCalled) return;
            mb.enabledCalled = false;
            Message(mb, "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float t) => destroyQueue.Add(new Pending { obj = obj, at = Time.time + t });

        /// <summary>Destroy was called on the script or its object, due by now: Unity starts no such script.</summary>
        static bool Doomed(MonoBehaviour mb) => destroyQueue.Any(p => p.at <= Time.time
            && (ReferenceEquals(p.obj, mb) || p.obj is GameObject g && mb.transform.IsChildOf(g.transform)));

        /// <summary>
        /// A Transform passed here is only marked destroyed and stays on its object, unlike Unity,
        /// which refuses to destroy a Transform and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var all = Subtree(go, true).ToList();
                var mbs = all.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(m => !m.destroyed).ToList();
                foreach (var mb in mbs) Disable(mb);
                foreach (var mb in mbs) if (mb.awoken) Message(mb, "OnDestroy");
                go.transform.parent_?.children.Remove(go.transform);
                foreach (var g in all)
                {
                    foreach (var c in g.components) c.destroyed = true;
                    g.destroyed = true;
                    objects.Remove(g);
                }
                behaviours.RemoveAll(b => b.destroyed);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.awoken) Message(mb, "OnDestroy");
                    behaviours.Remove(mb);
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Disable(MonoBehaviour mb)
        {
            foreach (var c in mb.coroutines.ToList()) c.Stop();
            timers.RemoveAll(t => t.mb == mb);
            SendDisable(mb);
        }

        /// <summary>Calls OnApplicationQuit on every live script, as the player does on exit.</summary>
        public static void Quit()
        {
            quitRequested = true;
            foreach (var mb in Live()) Message(mb, "OnApplicationQuit");
        }

        // ---- messages by reflection ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                        .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                return methodCache[(type, name)] = m;
            }
        }

        static object Message(MonoBehaviour mb, string name)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null || m.GetParameters().Length != 0) return null;
            return Invoke(mb, m, null);
        }

        internal static bool Call(MonoBehaviour mb, string name, object arg)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            var r = Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            if (r is IEnumerator e) StartCoroutine(mb, e, null);
            return true;
        }

        static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (mb.destroyed || !mb.go.activeInHierarchy)
            {
                Debug.LogError($"StartCoroutine on {mb.name}: the object is inactive");
                return null;
            }
            var c = new Coroutine { owner = mb, routine = routine, methodName = name };
            c.stack.Push(routine);
            mb.coroutines.Add(c);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void Finish(Coroutine c)
        {
            c.done = true;
            c.owner.coroutines.Remove(c);
            coroutines.Remove(c);
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.waitStart = Time.time;
                c.frame = Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds w: return !endOfFrame && Time.time >= c.waitStart + w.seconds - 1e-5f;
                case CustomYieldInstruction y: return !endOfFrame && !y.keepWaiting;
                case Coroutine other: return !endOfFrame && other.done;
                case AsyncOperation op: return !endOfFrame && op.isDone;
                default: return !endOfFrame && c.frame < Time.frameCount;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
                if (!c.done && Ready(c, endOfFrame)) Advance(c);
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat) =>
            timers.Add(new Timer { mb = mb, method = method, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour mb, string method) =>
            timers.RemoveAll(t => t.mb == mb && (method == null || t.method == method));
        internal static bool IsInvoking(MonoBehaviour mb, string method) => timers.Any(t => t.mb == mb && t.method == method);

        static void RunTimers()
        {
            foreach (var t in timers.Where(t => t.at <= Time.time + 1e-5f).ToList())
            {
                if (!timers.Contains(t)) continue;
                if (t.repeat > 0) t.at += t.repeat; else timers.Remove(t);
                if (t.mb.destroyed) { timers.Remove(t); continue; }
                if (t.mb.go.activeInHierarchy) Call(t.mb, t.method, null);
            }
        }

        // ---- scenes ----

        internal static void RequestLoad(string name, LoadSceneMode mode)
        {
            int index = sceneBuilders.FindIndex(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                Debug.LogError($"LoadScene: no scene registered as '{name}'");
                return;
            }
            pendingLoad = (index, mode);
        }

        internal static void RequestLoad(int index, LoadSceneMode mode)
        {
            if (index < 0 || index >= sceneBuilders.Count) Debug.LogError($"LoadScene: no scene registered at {index}");
            else pendingLoad = (index, mode);
        }

        static void DoLoad(int index, LoadSceneMode mode)
        {
            var old = ActiveScene;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in RootObjects().Where(g => g.sceneHandle != Scene.DontDestroyHandle)) DestroyNow(go);
                destroyQueue.RemoveAll(p => !p.obj);
                scenes.Clear();
            }
            int handle = nextSceneHandle++;
            scenes[handle] = new SceneInfo { name = sceneBuilders[index].name };
            if (mode == LoadSceneMode.Single || activeScene == 0) activeScene = handle;
            Print($"[scene] {sceneBuilders[index].name}");
            int keep = activeScene;
            activeScene = handle;
            Build(sceneBuilders[index].build);
            activeScene = keep;
            var loaded = new Scene(handle);
            SceneManager.RaiseLoaded(loaded, mode);
            if (mode == LoadSceneMode.Single) SceneManager.RaiseActiveChanged(old, loaded);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null) throw new ArgumentException("Instantiate: the original is null");
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            // An original that is neither a GameObject nor a Component, such as a
            // ScriptableObject, comes back as the same instance, unlike Unity, which returns a new
            // copy of it.
            if (srcRoot == null) return original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = null;
            Build(() =>
            {
                copy = CloneTree(srcRoot, map);
                foreach (var pair in map.ToList()) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                copy.name = srcRoot.name + "(Clone)";
                var t = copy.transform;
                if (parent != null)
                {
                    t.SetParent(parent, false);
                    if (worldPositionStays && position == null)
                    {
                        t.position = srcRoot.transform.position;
                        t.rotation = srcRoot.transform.rotation;
                    }
                }
                if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
            });
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.sceneHandle = activeScene;
            go.activeSelf_ = src.activeSelf_;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabled_ = sb.enabled_;
            bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
            for (var t = src.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Transform) || t == typeof(RectTransform))
                    {
                        if (f.Name == nameof(Transform.parent_) || f.Name == nameof(Transform.children)) continue;
                    }
                    else if (!engineType && !Serialized(f)) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && !(f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>));

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) na.SetValue(Remap(na.GetValue(i), map), i);
                    return na;
                case IList l when value.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var x in l) nl.Add(Remap(x, map));
                    return nl;
                case object o when !(o is string) && !o.GetType().IsValueType && o.GetType().IsDefined(typeof(SerializableAttribute), false):
                    // a serializable class is copied by its serialized fields; runtime listeners are not among them
                    var copy = Activator.CreateInstance(o.GetType(), true);
                    foreach (var f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (Serialized(f)) f.SetValue(copy, Remap(f.GetValue(o), map));
                    return copy;
                default: return value;
            }
        }

        // ---- the main thread ----

        class MainThreadContext : SynchronizationContext
        {
            public readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
            public readonly AutoResetEvent signal = new AutoResetEvent(false);
            public Thread thread;

            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Enqueue((d, state));
                signal.Set();
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == thread) d(state);
                else Post(d, state);
            }

            public void Drain()
            {
                int n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out var item))
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
