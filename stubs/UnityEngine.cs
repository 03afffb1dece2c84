// Stand-in for the Unity engine (UnityEngine and its UI, event and TextMeshPro parts): plain game objects,
// components, transforms and one frame loop, so the plug-in runs outside the game. Not the engine itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        private string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }

        internal virtual bool IsDestroyed { get { return false; } }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) { return true; }
            return a is null ? b.IsDestroyed : b is null && a.IsDestroyed;
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // This stub ignores the rotation argument, which Unity applies to the copy.
            GameObject go = original.Clone(null);
            go.transform.position = position;
            go.WakeTree();
            return go;
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject go = original.Clone(parent);
            go.WakeTree();
            return go;
        }

        public static void Destroy(Object obj)
        {
            // This stub destroys immediately and ignores a component. Unity defers destruction to
            // the end of the frame and removes a passed component.
            if (obj is GameObject go) { go.DestroyTree(); }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return s_live.Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).OfType<T>().ToArray();
        }

        /// <summary>One frame: Update on every live, active and awoken MonoBehaviour.</summary>
        internal static void RunUpdates()
        {
            foreach (GameObject go in s_live.ToList())
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (Component c in go.m_components.ToList())
                {
                    if (c is MonoBehaviour && c.m_awoken) { c.Call("Update"); }
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;
        private bool m_destroyed;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in components.Where(t => t != typeof(RectTransform))) { AddComponent(t); }
            s_live.Add(this);
        }

        private GameObject() { s_live.Add(this); }

        public Transform transform { get { return (Transform)m_components[0]; } }
        internal override bool IsDestroyed { get { return m_destroyed; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            m_active = value;
            if (activeInHierarchy) { WakeTree(); }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Awake runs at once on an active object, else when it becomes active.
            if (activeInHierarchy) { c.Wake(); }
            return c;
        }

        public T GetComponent<T>() { return m_components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            // This stub also searches inactive children, which Unity skips by default.
            return own != null ? own : transform.m_children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            m_components.Add(c);
        }

        internal GameObject Clone(Transform parent)
        {
            var go = new GameObject { name = name, m_active = m_active };
            foreach (Component c in m_components)
            {
                Component copy = c.Copy();
                copy.m_awoken = false;
                go.Attach(copy);
            }
            go.transform.m_parent = null;
            go.transform.m_children = new List<Transform>();
            go.transform.SetParent(parent, false);
            foreach (Transform child in transform.m_children) { child.gameObject.Clone(go.transform); }
            return go;
        }

        internal void WakeTree()
        {
            if (!activeInHierarchy) { return; }
            foreach (Component c in m_components.ToList()) { c.Wake(); }
            foreach (Transform child in transform.m_children.ToList()) { child.gameObject.WakeTree(); }
        }

        internal void DestroyTree()
        {
            transform.SetParent(null, true);
            foreach (Transform child in transform.m_children.ToList()) { child.gameObject.DestroyTree(); }
            s_live.Remove(this);
            m_destroyed = true;
        }
    }

    public class Component : Object
    {
        internal bool m_awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        internal override bool IsDestroyed { get { return gameObject.IsDestroyed; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>
        /// This is a shallow copy, so a list field is shared with the original. Unity copies
        /// serialized fields.
        /// </summary>
        internal virtual Component Copy() { return (Component)MemberwiseClone(); }

        internal void Wake()
        {
            if (m_awoken) { return; }
            m_awoken = true;
            Call("Awake");
        }

        internal void Call(string message)
        {
            MethodInfo m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            m?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent { get { return m_parent; } }

        public Vector3 position
        {
            // This stub only adds parent offsets, ignoring the rotation and scale that Unity
            // applies.
            get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
            set { localPosition = m_parent == null ? value : value - m_parent.position; }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays) { position = world; }
        }

        /// <summary>
        /// This stub matches only a direct child's name, while Unity also accepts slash-separated
        /// paths.
        /// </summary>
        public Transform Find(string n) { return m_children.FirstOrDefault(c => c.name == n); }

        public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }
    }

    /// <summary>A flat rectangle: its pivot sits at its position, its size is sizeDelta.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, sizeDelta;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This stub ignores anchors, which Unity measures anchoredPosition from.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position;
            float left = p.x - pivot.x * sizeDelta.x, bottom = p.y - pivot.y * sizeDelta.y;
            corners[0] = new Vector3(left, bottom, p.z);
            corners[1] = new Vector3(left, bottom + sizeDelta.y, p.z);
            corners[2] = new Vector3(left + sizeDelta.x, bottom + sizeDelta.y, p.z);
            corners[3] = new Vector3(left + sizeDelta.x, bottom, p.z);
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return default(Vector2); } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return default(Vector3); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Quaternion
    {
        /// <summary>
        /// This stub returns an all-zero value, unlike Unity's (0,0,0,1).
        /// </summary>
        public static Quaternion identity { get { return default(Quaternion); } }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    }

    /// <summary>
    /// realtimeSinceStartup can be set in this stub, whereas in Unity it is read-only.
    /// </summary>
    public static class Time
    {
        /// <summary>The host's clock; the stand-in game advances it each frame.</summary>
        public static float realtimeSinceStartup { get; set; }
    }

    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftControl, RightControl, LeftShift, LeftAlt }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return s_down.Contains(key); }
        /// <summary>
        /// This stub reports true for as long as the key is held, like GetKey. In Unity it is true
        /// only in the frame the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }

        /// <summary>The host presses a key; it is down for the next frame.</summary>
        public static void Press(KeyCode key) { s_down.Add(key); }

        internal static void Release(KeyCode key) { s_down.Remove(key); }
        internal static void EndFrame() { s_down.Clear(); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in m_listeners.ToList()) { a(); } }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { public Vector2 delta; }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center }

    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public TextAlignmentOptions alignment;
    }
}
