// A plain stand-in for the Unity engine: the members the plug-in calls, and the engine's own part (frames,
// scenes, keys, IMGUI drawn as text lines) that the example and the tests drive.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    /// <summary>
    /// Only these keys, numbered in order; Unity's KeyCode has many more keys and other numbers, so
    /// only parsing by name matches.
    /// </summary>
    public enum KeyCode { None, Escape, Tab, Space, Return, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }
    public enum CursorLockMode { None, Locked, Confined }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    }

    public struct Rect(float x, float y, float width, float height)
    {
        public float x = x, y = y, width = width, height = height;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Round(float f) => MathF.Round(f);
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new();
        /// <summary>The host presses a key; it is down during the next frame.</summary>
        public static void Press(KeyCode key) => pressed.Add(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
        internal static void EndFrame() => pressed.Clear();
    }

    public class Object
    {
        /// <summary>Every live GameObject of the loaded scenes, in creation order.</summary>
        internal static readonly List<GameObject> live = new();
        internal bool destroyed, kept;
        public string name;
        public HideFlags hideFlags;

        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).kept = true;

        /// <summary>
        /// Unlike Unity, destroying a GameObject leaves its children live and calls no OnDestroy.
        /// </summary>
        public static void DestroyImmediate(Object target)
        {
            target.destroyed = true;
            if (target is Component c) c.gameObject.components.Remove(c);
            else foreach (var c2 in ((GameObject)target).components) c2.destroyed = true;
            live.Remove(target as GameObject);
        }

        /// <summary>
        /// Unlike Unity, the copy keeps the original's name without "(Clone)", and its components
        /// get no Awake call.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = original.Copy();
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>
        /// Both arguments are ignored; components come in GameObject creation order, then in
        /// component order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) =>
            live.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new();
        public Transform transform => (Transform)components[0];

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            live.Add(this);
            Add(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in types.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Add((Component)Activator.CreateInstance(type));
            Engine.Call(c, "Awake");
            return c;
        }

        private Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        /// <summary>A copy with copies of its components and children, as Instantiate makes.</summary>
        internal GameObject Copy()
        {
            var go = (GameObject)MemberwiseClone();
            go.kept = false;
            go.components = new();
            live.Add(go);
            foreach (var c in components) go.Add(c.Copy());
            go.transform.parent = null;
            go.transform.children = new();
            foreach (var child in transform.children) child.gameObject.Copy().transform.SetParent(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal List<Transform> children = new();
        /// <summary>
        /// This is a plain field: moving a parent never moves its children, unlike Unity.
        /// </summary>
        public Vector3 position;
        public Transform parent { get; internal set; }

        public void SetParent(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// A root object gives 0 here; Unity gives its index among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parent?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            // Throws on a root object, which Unity would instead reorder among the scene's roots.
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        /// <summary>
        /// Settable here; Unity's RectTransform.rect is read-only, computed from anchors and size.
        /// </summary>
        public Rect rect;
    }

    /// <summary>The engine's own part: frames and scene loads, driven by the host.</summary>
    public static class Engine
    {
        private static readonly HashSet<Component> started = new();

        /// <summary>One frame: Start once, then Update, LateUpdate and OnGUI on every live MonoBehaviour.</summary>
        public static void Frame()
        {
            GUILayout.Lines.Clear();
            // OnGUI runs once per frame here; Unity calls it at least twice, for layout and for
            // repaint events.
            foreach (var name in new[] { "Start", "Update", "LateUpdate", "OnGUI" })
                foreach (var m in Object.FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                    if (m != null && (name != "Start" || started.Add(m))) Call(m, name);
            Input.EndFrame();
            GUILayout.EndFrame();
        }

        /// <summary>A new scene: what is not DontDestroyOnLoad is destroyed.</summary>
        public static void LoadScene()
        {
            // Everything not marked kept is destroyed at once, children of kept objects included;
            // in Unity the load completes later, and DontDestroyOnLoad keeps a root's whole
            // hierarchy.
            foreach (var go in Object.live.Where(g => !g.kept).ToList()) Object.DestroyImmediate(go);
        }

        internal static void Call(Component c, string method) =>
            c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(c, null);
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static int depth;
        public static void DragWindow() { }
    }

    public class GUILayoutOption { }

    /// <summary>IMGUI drawn as text: each control a line, a horizontal group one line.</summary>
    public static class GUILayout
    {
        public static readonly List<string> Lines = new();
        private static List<string> row;
        private static readonly List<string> labels = new();
        private static string click, dragLabel;
        private static float dragValue;

        /// <summary>The host clicks the button or toggle with this text in the next frame.</summary>
        public static void Click(string text) => click = text;

        /// <summary>The host sets the slider under this label to a value in the next frame.</summary>
        public static void Drag(string label, float value) => (dragLabel, dragValue) = (label, value);

        internal static void EndFrame() => click = dragLabel = null;

        private static void Draw(string text)
        {
            if (row != null) row.Add(text);
            else Lines.Add(text);
        }

        /// <summary>A click names a control's text, or a row's first label and a button's text; one control takes it.</summary>
        private static bool Clicked(string text)
        {
            bool hit = click == text.Trim() || row?.Count > 0 && click == row[0] + " " + text;
            if (hit) click = null;
            return hit;
        }

        public static GUILayoutOption Width(float width) => new();

        /// <summary>
        /// Returns screenRect unchanged; Unity's GUILayout.Window returns the rect fitted to the
        /// window's contents.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            Draw("== " + text + " ==");
            func(id);
            return screenRect;
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginHorizontal() => row = new();

        public static void EndHorizontal()
        {
            Lines.Add(string.Join("  ", row));
            row = null;
        }

        public static void Space(float pixels) { }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            labels.Add(text);
            Draw(text);
        }

        public static bool Toggle(bool value, string text)
        {
            if (Clicked(text)) value = !value;
            Draw((value ? "[x]" : "[ ]") + text);
            return value;
        }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            bool clicked = Clicked(text);
            Draw("[" + text + "]");
            return clicked;
        }

        /// <summary>A drag is taken by the slider that comes after the label it names.</summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue)
        {
            if (dragLabel != null && labels.Contains(dragLabel)) value = Math.Clamp(dragValue, leftValue, rightValue);
            labels.Clear();
            Draw($"<slider {value.ToString(CultureInfo.InvariantCulture)} of {leftValue}..{rightValue}>");
            return value;
        }
    }
}
