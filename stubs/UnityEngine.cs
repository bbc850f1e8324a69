// Stand-in for the Unity engine (not served here): only the members that src/ calls, behaving as
// Unity does where a job depends on it. It is not a rebuild: no scenes, no child hierarchy, and the
// IMGUI calls are "rendered" as text lines on standard output. The host drives it through Engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The host's side: runs frames, sets their input and quits.
    public static class Engine
    {
        public static readonly List<GameObject> Live = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Pending = new List<Object>();

        // Input for the next frame, cleared when it ends.
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
        public static string Click;
        public static float? Slider;

        // One frame: Start for new behaviours, Update, OnGUI, then the deferred destroys.
        public static void RunFrame()
        {
            // By index, so a behaviour added during Update gets Start and Update in this frame.
            for (int i = 0; i < Behaviours.Count; i++)
            {
                var b = Behaviours[i];
                if (!b.started)
                {
                    b.started = true;
                    Send(b, "Start");
                }
                Send(b, "Update");
            }
            foreach (var b in Behaviours.ToArray()) Send(b, "OnGUI");
            DestroyPending();
            KeysDown.Clear();
            Click = null;
            Slider = null;
        }

        // Quitting destroys every live object.
        public static void Quit()
        {
            foreach (var go in Live.ToArray()) Object.Destroy(go);
            DestroyPending();
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
        }

        static void DestroyPending()
        {
            // By index: OnDestroy may destroy more objects.
            for (int i = 0; i < Pending.Count; i++)
            {
                var obj = Pending[i];
                if (obj.destroyed) continue;
                obj.destroyed = true;
                if (obj is GameObject go)
                {
                    Live.Remove(go);
                    foreach (var c in go.components)
                    {
                        if (c is MonoBehaviour b && Behaviours.Remove(b)) Send(b, "OnDestroy");
                        c.destroyed = true;
                    }
                }
            }
            Pending.Clear();
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object equals null, as in Unity.
        static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!Alive(a) && !Alive(b)) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        // Deferred to the end of the current frame.
        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.Pending.Add(obj);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            foreach (var c in original.components) copy.Attach((Component)c.MemberwiseClone());
            return copy;
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) Attach((Component)Activator.CreateInstance(type, true));
        }

        // An asset (a bundle's prefab) is not a live scene object.
        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            if (live) Engine.Live.Add(this);
        }

        public T AddComponent<T>() where T : Component => (T)Attach(Activator.CreateInstance<T>());

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                b.started = false;
                Engine.Behaviours.Add(b);
                Engine.Send(b, "Awake");
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // No child hierarchy here: the object's own components.
        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials;
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
        // The float properties of the material's shader, with their values.
        internal readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public bool HasProperty(string name) => floats.ContainsKey(name);
        public float GetFloat(string name) => floats.GetValueOrDefault(name);

        public void SetFloat(string name, float value)
        {
            if (HasProperty(name)) floats[name] = value;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode
    {
        Insert,
        Home,
        F10
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.KeysDown.Contains(key);
    }

    public static class Mathf
    {
        public static bool Approximately(float a, float b) => Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    // IMGUI, drawn as one text line per window, label, slider and button.
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color = Color.white;

        public static void Box(Rect position, GUIContent content)
        {
        }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Console.WriteLine($"[Window] {text}");
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position)
        {
        }
    }

    public static class GUILayout
    {
        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }

        public static void Space(float pixels)
        {
        }

        public static void Label(string text) => Console.WriteLine($"  [Label] {text}");

        // Returns the host's drag, clamped to the range, in the frame it is made.
        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            Console.WriteLine(FormattableString.Invariant($"  [Slider] {value} ({leftValue} to {rightValue})"));
            return Engine.Slider.HasValue ? Math.Clamp(Engine.Slider.Value, leftValue, rightValue) : value;
        }

        public static bool Button(string text)
        {
            Console.WriteLine($"  [Button] {text}");
            return text == Engine.Click;
        }
    }
}
