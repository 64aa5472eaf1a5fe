// Stand-in for Unity's device and application services: Time, Application, Screen, SystemInfo, Input, Debug, Resources, scenes, layers, attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        internal static float m_Time, frameDelta;
        internal static bool inFixed;

        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float time => inFixed ? fixedTime : m_Time;
        public static float deltaTime => inFixed ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This stub only advances realtimeSinceStartup once per frame, unlike Unity's, which keeps
        /// counting during a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }

        internal static void Advance(float unscaled)
        {
            unscaledDeltaTime = unscaled;
            unscaledTime += unscaled;
            frameDelta = unscaled * scale;
            m_Time += frameDelta;
            frameCount++;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary>
        /// These are fixed values whatever the host runs on, unlike Unity, which reports the real
        /// platform and player.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static string identifier => "com.example.runner";
        public static int targetFrameRate { get; set; } = 30;
        /// <summary>The save folder; the host points it at the folder given with --data.</summary>
        public static string persistentDataPath { get; set; } = Path.GetFullPath("save");
        public static event Action lowMemory;
        /// <summary>Every URL opened, in order; each also prints one line.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Console.WriteLine("Application: open URL " + url);
        }

        internal static void RaiseLowMemory() => lowMemory?.Invoke();
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 420f;

        /// <summary>
        /// In this stub the fullscreen argument is ignored and the size changes at once. Unity
        /// applies a resolution change when the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public enum GraphicsDeviceType { OpenGLES3 = 11, Vulkan = 21 }
    public enum GraphicsTier { Tier1, Tier2, Tier3 }

    public static class SystemInfo
    {
        /// <summary>
        /// This stub gives fixed numbers rather than the device's.
        /// </summary>
        public static int graphicsMemorySize => 2048;
        public static int systemMemorySize => 3840;
        public static int processorCount => 8;
        public static int graphicsShaderLevel => 45;
        public static int processorFrequency => 2200;
        public static string processorType => "ARM64 FP ASIMD AES";
        public static string deviceModel => "Generic Android phone";
        public static bool supportsImageEffects => true;
        public static bool supportsInstancing => true;
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.OpenGLES3;
    }

    public static class Graphics
    {
        public static GraphicsTier activeTier => GraphicsTier.Tier2;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => 2;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();

        public static void Log(object message) => unityLogger.Write(message);
        /// <summary>
        /// Warnings and errors are written just like plain messages here, with no level or stack
        /// trace.
        /// </summary>
        public static void LogWarning(object message) => unityLogger.Write(message);
        public static void LogError(object message) => unityLogger.Write(message);
    }

    /// <summary>Unity's console; log lines go to standard error while logging is enabled.</summary>
    public class Logger
    {
        public bool logEnabled { get; set; } = true;

        internal void Write(object message)
        {
            if (logEnabled) Console.Error.WriteLine(message);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>What a build's Resources folders would hold, registered by the host.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;

        public static Object Load(string path) => assets.TryGetValue(path, out Object o) ? o : null;

        /// <summary>
        /// Nothing is unloaded in this stub.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public struct LayerMask
    {
        static readonly string[] layers =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Level", "Obstacle", "Enemy", "Floor", "CityPanels", "Player"
        };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layers, layerName);
    }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();

        public static int depth { get; set; }

        /// <summary>The labels drawn by OnGUI in the last frame.</summary>
        public static IReadOnlyList<string> Labels => labels;

        /// <summary>
        /// The text is only recorded in this stub, and nothing is drawn.
        /// </summary>
        public static void Label(Rect position, string text) => labels.Add(text);
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum KeyCode { None = 0, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

    /// <summary>The device's touch screen and keys; the host presses, moves and releases.</summary>
    public static class Input
    {
        static Vector2? pressed, previous;
        static bool releasing, began, ended;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Touch current;

        public static void Press(Vector2 position)
        {
            pressed = position;
            previous = null;
            began = true;
            releasing = ended = false;
        }

        public static void Move(Vector2 position) => pressed = position;
        public static void Release() => releasing = pressed.HasValue;
        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }

        /// <summary>A press is Began for one frame, then Moved or Stationary; a release shows as Ended for one frame.</summary>
        internal static void NextFrame()
        {
            if (ended) { pressed = previous = null; releasing = ended = false; }
            if (!pressed.HasValue) { touchCount = 0; return; }
            Vector2 p = pressed.Value;
            current = new Touch
            {
                position = p,
                deltaPosition = previous.HasValue ? p - previous.Value : Vector2.zero,
                phase = began ? TouchPhase.Began : releasing ? TouchPhase.Ended : previous.HasValue && previous.Value != p ? TouchPhase.Moved : TouchPhase.Stationary
            };
            ended = current.phase == TouchPhase.Ended;
            began = false;
            previous = p;
            touchCount = 1;
        }

        public static int touchCount { get; private set; }
        /// <summary>
        /// The index is ignored in this stub, whereas Unity throws for an index beyond touchCount.
        /// </summary>
        public static Touch GetTouch(int index) => current;
        public static Vector3 mousePosition => pressed ?? previous ?? Vector2.zero;
        /// <summary>
        /// The button argument is ignored here, and any touch that has not ended counts as pressed.
        /// </summary>
        public static bool GetMouseButton(int button) => touchCount > 0 && current.phase != TouchPhase.Ended;
        public static bool GetKey(KeyCode key) => keys.Contains(key);

        /// <summary>
        /// This stub snaps to -1, 0 or 1, with no smoothing, and gives 0 for an unknown name,
        /// whereas Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => (GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.DownArrow) ? 1 : 0),
            _ => 0
        };
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    /// <summary>The build holds one scene, the one the host builds.</summary>
    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => 1;
        public static Scene GetActiveScene() => new Scene { buildIndex = 0 };
        /// <summary>
        /// The operation this stub returns loads nothing.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => new AsyncOperation();
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>
    /// In this stub Assert has no members.
    /// </summary>
    public static class Assert { }
}
