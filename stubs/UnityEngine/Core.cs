// Stand-in for the Unity engine's static services: time, input, scenes, coroutine yields, logging,
// application, screen, cursor, quality settings, resources and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Unity's clock also moves within a frame; this one only moves when a frame advances.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale = 1;

        /// <summary>
        /// No cap on dt here, unlike Unity's maximumDeltaTime: a 2-second step adds 2 seconds,
        /// times timeScale, to time.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; timeScale = 1; }
    }

    public enum KeyCode
    {
        None, Tab, Return, Escape, Space, KeypadEnter, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, RightShift, LeftAlt,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        A, B, C, D, F, H, I, K, M, O, P, R, S, U, V, W,
        Mouse0, Mouse1, Mouse2
    }

    /// <summary>Input state for a frame, set by the host (Press, Hold, Release, SetAxis, Click).</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;

        public static bool GetKey(KeyCode k) => held.Contains(k);
        public static bool GetKeyDown(KeyCode k) => down.Contains(k);
        public static bool GetKeyUp(KeyCode k) => up.Contains(k);
        /// <summary>
        /// Unlike Unity, a name that is not a KeyCode member gives false rather than an error, and
        /// Unity's spaced names such as "left shift" are not found.
        /// </summary>
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
        public static bool anyKeyDown => down.Count > 0;
        /// <summary>A value the host set; else the movement axes follow the held keys, as the default input axes do.</summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v
            : name == "Vertical" ? Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow)
            : name == "Horizontal" ? Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow) : 0;
        /// <summary>
        /// Unlike Unity's axes, these jump straight to -1, 0 or 1 with no smoothing, both keys of a
        /// pair cancel, and an unknown axis name gives 0 rather than an error.
        /// </summary>
        static float Axis(KeyCode plus, KeyCode plusToo, KeyCode minus, KeyCode minusToo) =>
            (GetKey(plus) || GetKey(plusToo) ? 1 : 0) - (GetKey(minus) || GetKey(minusToo) ? 1 : 0);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);

        // host side
        public static void Press(KeyCode k) { down.Add(k); held.Add(k); }
        public static void Release(KeyCode k) { if (held.Remove(k)) up.Add(k); }
        public static void Tap(KeyCode k) { Press(k); up.Add(k); }
        public static void SetAxis(string name, float value) => axes[name] = value;
        internal static void EndFrame()
        {
            foreach (var k in up) held.Remove(k);
            down.Clear(); up.Clear();
            mouseScrollDelta = Vector2.zero;
        }
        internal static void Reset() { held.Clear(); EndFrame(); axes.Clear(); mousePosition = Vector3.zero; }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitStart;
        internal int frame;
        internal bool done;
        internal void Stop() { if (!done) Engine.Finish(this); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until - 1e-5f;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Engine.Print(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Engine.Print("Warning: " + message);
        public static void LogError(object message) => Engine.Print("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception e) => LogError(e.ToString());
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, Android, LinuxPlayer }
    public enum SystemLanguage { English }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string dataPath;
        /// <summary>
        /// Fixed values here, whatever the machine or its language, unlike Unity.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate = -1;
        public static readonly List<string> openedURLs = new List<string>();

        /// <summary>Where files kept across runs live; the host may point it elsewhere (the VENUE_DATA_PATH setting).</summary>
        public static string persistentDataPath
        {
            get => dataPath ??= Environment.GetEnvironmentVariable("VENUE_DATA_PATH")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "venue");
            set => dataPath = value;
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// Records and prints the link; nothing is opened.
        /// </summary>
        public static void OpenURL(string url)
        {
            openedURLs.Add(url);
            Engine.Print("[open url] " + url);
        }
        public static void Quit() => Engine.Quit();
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
        public static float dpi = 96;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        public static Resolution[] resolutions =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
        };
        /// <summary>
        /// Applies at once here; Unity switches when the frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w; height = h; fullScreenMode = mode;
        }
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        public static Texture2D current;
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) => current = texture;
    }

    public enum ShadowQuality { Disable, All }

    public static class QualitySettings
    {
        public static float lodBias = 1;
        public static int vSyncCount = 1;
        public static ShadowQuality shadows = ShadowQuality.All;
        public static string[] names = { "Low", "Medium", "High", "Ultra" };
        static int level = 2;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Mathf.Clamp(index, 0, names.Length - 1);
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Here the machine name in lower case, not an identifier Unity derives from the hardware.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName.ToLowerInvariant();
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer = "";
    }

    public class TextEditor
    {
        public string text = "";
        public void SelectAll() { }
        public void Copy() => GUIUtility.systemCopyBuffer = text;
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] data) { this.data = data; }
        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
    }

    /// <summary>Finds objects the host registered, then files shipped under a Resources folder.</summary>
    public static class Resources
    {
        /// <summary>
        /// Unlike Unity, a file is read only from a Resources folder beside the program, matched by
        /// name without extension, and always comes back as a TextAsset, so Load&lt;Texture2D&gt;
        /// of such a file gives null.
        /// </summary>
        public static Object Load(string path) => Engine.FindResource(path) ?? LoadFile(path);
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object Load(string path, Type type) { var o = Load(path); return type.IsInstanceOfType(o) ? o : null; }
        /// <summary>
        /// Completes at once and frees nothing.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        static Object LoadFile(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }
    }

    public struct LayerMask
    {
        static readonly List<string> layers = new List<string> { "Default" };
        /// <summary>
        /// Unity gives -1 for a layer name not defined; here the name is added as the next layer,
        /// so the first unknown name gets 1.
        /// </summary>
        public static int NameToLayer(string name)
        {
            int i = layers.IndexOf(name);
            if (i < 0) { layers.Add(name); i = layers.Count - 1; }
            return i;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute { public SpaceAttribute(float height = 8) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal const int DontDestroyHandle = -2, AssetHandle = -1;
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => Engine.SceneName(handle);
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene() => Engine.ActiveScene;
        public static void LoadScene(string name) => Engine.RequestLoad(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => Engine.RequestLoad(name, mode);
        public static void LoadScene(int index) => Engine.RequestLoad(index, LoadSceneMode.Single);
        public static void LoadScene(int index, LoadSceneMode mode) => Engine.RequestLoad(index, mode);

        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseActiveChanged(Scene a, Scene b) => activeSceneChanged?.Invoke(a, b);
        internal static void ClearHandlers() { sceneLoaded = null; activeSceneChanged = null; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A list of listeners called in the order they were added.</summary>
    [Serializable]
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg) { foreach (var l in listeners.ToList()) l(arg); }
    }
}
