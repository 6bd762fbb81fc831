// Stand-in for the Unity engine's object model, which cannot run here: objects that read as null
// once destroyed, game objects with components, MonoBehaviour messages sent by name, and the
// frame loop that the host drives with Engine.Frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        /// <summary>
        /// A component keeps a name of its own here, null unless set, unlike Unity, where reading
        /// or writing a component's name uses its game object's name.
        /// </summary>
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static implicit operator bool(Object o) => (object)o != null && !o.m_destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        // Destroy takes effect at the end of the frame; DestroyImmediate at once.
        public static void Destroy(Object o)
        {
            if (o) Engine.s_pending.Add(o);
        }

        public static void DestroyImmediate(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.m_components.ToArray()) DestroyImmediate(c);
                go.transform.SetParent(null, false);
                Engine.s_objects.Remove(go);
            }
            else if (o is Component c) c.Remove();
            o.m_destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public Transform transform { get; }

        // A RectTransform among the types replaces the plain Transform, as for UI objects.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.s_objects.Add(this);
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// SetActive only flips the flag in this stub. Unity also runs Awake at once on sleeping
        /// behaviours when the object becomes active, whereas here that waits for the next message
        /// the frame loop sends.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return c;
        }

        private Component Attach(Component c)
        {
            c.gameObject = this;
            m_components.Add(c);
            return c;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.m_components.OfType<T>());
            foreach (Transform child in t.m_children) Collect(child, includeInactive, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual void Remove() => gameObject.m_components.Remove(this);
    }

    // Awake, Update, FixedUpdate, LateUpdate and OnDestroy are found by name, private ones too.
    public class MonoBehaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        private bool m_awake;

        internal void Wake()
        {
            m_awake = true;
            Send("Awake");
        }

        internal override void Remove()
        {
            if (m_awake) Send("OnDestroy");
            base.Remove();
        }

        internal void Send(string message)
        {
            Type type = GetType();
            if (!s_messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_messages[(type, message)] = method;
            }
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        internal bool IsAwake => m_awake;
    }

    // The host's side of the engine: one call runs one frame of game time.
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Object> s_pending = new List<Object>();
        private static double s_clock;

        // FixedUpdate in 0.02 s steps up to the frame's time, then Update, LateUpdate and the
        // destroys asked for during the frame.
        public static void Frame(float dt)
        {
            s_clock += dt;
            Time.unscaledDeltaTime = dt;
            while (Time.fixedTime + Time.fixedDeltaTime <= s_clock + 1e-6)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.time = Time.fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
            }
            Time.time = (float)s_clock;
            Time.deltaTime = dt;
            Send("Update");
            Send("LateUpdate");
            foreach (Object o in s_pending.ToArray()) Object.DestroyImmediate(o);
            s_pending.Clear();
        }

        private static void Send(string message)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go || !go.activeInHierarchy) continue;
                foreach (MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!mb) continue;
                    if (!mb.IsAwake) mb.Wake();
                    mb.Send(message);
                }
            }
        }
    }
}
