// Stand-in for the Unity engine, which is not on this machine: only the members that the project's
// scripts call, run the way a Unity player runs them (Awake, Start, Update, coroutines, OnDestroy,
// RuntimeInitializeOnLoadMethod). Player is the stand-in's own entry point; it renders nothing, and
// AudioSource prints what it would play in place of a sound device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        /// <summary>
        /// Does nothing here; Unity moves the object out of its scene so it outlives scene loads,
        /// and this stub never loads scenes.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Destroys at once, where Unity defers destruction to the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity overloads == so that a destroyed object equals null; this stub does not, so a
            // destroyed object still tests non-null.
            if (obj == null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (var component in go.components.ToArray()) Destroy(component);
            }
            else if (obj is MonoBehaviour behaviour)
            {
                Player.behaviours.Remove(behaviour);
                if (behaviour.awoken) Player.Invoke(behaviour, "OnDestroy");
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; }

        public bool activeInHierarchy =>
            _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            // Only Awake is run here; Unity also calls OnEnable on an enabled behaviour after
            // Awake.
            if (activeInHierarchy) Player.Awake(component);
            return component;
        }

        public void SetActive(bool value)
        {
            // Deactivating only clears the flag; Unity would call OnDisable, and OnEnable on
            // reactivation, which this stub never sends.
            _active = value;
            if (activeInHierarchy) AwakeTree(this);
        }

        static void AwakeTree(GameObject go)
        {
            foreach (var component in go.components.ToArray()) Player.Awake(component);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject._active) AwakeTree(child.gameObject);
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        /// <summary>Runs the routine to its first yield now, then one step a frame after Update.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            // Each frame advances one step whatever the routine yields, so WaitForSeconds and
            // similar yields are not honoured as they are in Unity.
            if (Player.Step(routine)) coroutines.Add(routine);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    /// <summary>The stand-in's own player loop: what Unity does between the project's calls.</summary>
    public static class Player
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        /// <summary>Runs the assembly's [RuntimeInitializeOnLoadMethod] static methods of one load type.</summary>
        public static void RunInitializers(Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            foreach (var type in assembly.GetTypes())
            foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute != null && attribute.loadType == loadType) Call(() => method.Invoke(null, null));
            }
        }

        /// <summary>One frame: Start for new behaviours, Update on enabled ones, then one coroutine step.</summary>
        public static void Tick()
        {
            foreach (var behaviour in Live())
                if (!behaviour.started && behaviour.enabled)
                {
                    behaviour.started = true;
                    Invoke(behaviour, "Start");
                }
            foreach (var behaviour in Live())
                if (behaviour.started && behaviour.enabled) Invoke(behaviour, "Update");
            foreach (var behaviour in Live())
                behaviour.coroutines.RemoveAll(routine => !Player.Step(routine));
        }

        /// <summary>Application quit: every object is destroyed, with its OnDestroy.</summary>
        public static void Quit()
        {
            foreach (var behaviour in behaviours.ToArray()) Object.Destroy(behaviour.gameObject);
        }

        static List<MonoBehaviour> Live() =>
            behaviours.FindAll(b => !b.destroyed && b.gameObject.activeInHierarchy);

        internal static void Awake(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || behaviour.awoken) return;
            behaviour.awoken = true;
            behaviours.Add(behaviour);
            Invoke(behaviour, "Awake");
        }

        internal static void Invoke(MonoBehaviour behaviour, string message)
        {
            var method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null) Call(() => method.Invoke(behaviour, null));
        }

        internal static bool Step(IEnumerator routine)
        {
            try { return routine.MoveNext(); }
            catch (Exception e) { Debug.LogError(e); return false; }
        }

        static void Call(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/&lt;path&gt;.json under Application.dataPath into a new T; null when missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            var asset = (T)JsonUtility.FromJson(File.ReadAllText(file), typeof(T));
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// System.Text.Json also writes public properties, which Unity's JsonUtility skips, and
        /// leaves out private [SerializeField] fields, which Unity writes; only public fields match
        /// Unity's output.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => JsonSerializer.Deserialize(json, type, Options);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool runInBackground { get; set; }
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
    }

    public static class Time
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        /// <summary>
        /// Unity also has a parameterless form that defaults to AfterSceneLoad; here the load type
        /// must be given.
        /// </summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
        public RuntimeInitializeLoadType loadType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The range is dropped; Unity keeps min and max for the inspector.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public class AudioClip : Object
    {
        /// <summary>A blank placeholder clip: there are no samples behind it here.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    /// <summary>Stands in for the sound device: prints the clip and the volume that it would play.</summary>
    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine($"[AudioSource] PlayOneShot {clip.name} volume={volumeScale}");
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : Behaviour { }
    public class RawImage : Behaviour { }
}

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value }

    public class InputAction
    {
        public InputAction(string name = null, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null) { }
    }
}
