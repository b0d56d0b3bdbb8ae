// A stand-in for Unity's API, not Unity: the object model, messages and the frame a host runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        bool _destroyed;
        internal virtual bool Dead { get => _destroyed; set => _destroyed = value; }

        // Unity's null: a destroyed object equals null and converts to false.
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.Dead;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// The original must be a GameObject here, because a component makes the cast throw.
        /// Unity's Instantiate also takes a component, clones its GameObject and returns the
        /// matching component.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject clone = ((GameObject)(Object)original).Clone(parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.Wake();
            return (T)(Object)clone;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj) => Engine.Pending.Add((GameObject)obj);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> Components = new();
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.Roots.Add(transform);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeInHierarchy => activeSelf && !Dead && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            (component as Behaviour)?.Refresh();
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Tree() => transform.Children.ToArray().SelectMany(t => t.gameObject.Tree()).Prepend(this);

        // Awake, OnEnable or OnDisable for every behaviour whose state changed.
        internal void Wake()
        {
            foreach (Behaviour b in Tree().ToList().SelectMany(g => g.Components.OfType<Behaviour>().ToList()))
            {
                b.Refresh();
            }
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject clone = (GameObject)MemberwiseClone();
            clone.Components = Components.Select(c => c.Copy(clone)).ToList();
            clone.transform.Children = new();
            clone.transform.Attach(parent);
            foreach (Transform child in transform.Children)
            {
                child.gameObject.Clone(clone.transform);
            }
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool Dead { get => gameObject.Dead; set { } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            gameObject.Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.GetComponent<T>();
                if (component != null) { return component; }
            }
            return default;
        }

        internal Component Copy(GameObject owner)
        {
            // The copy is shallow: a field pointing into the cloned hierarchy still points at the
            // original, whereas Unity's Instantiate redirects such references to the clone.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            if (copy is Behaviour b) { b.Awoken = b.Live = b.Started = false; }
            return copy;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool Awoken, Live, Started;
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new();

        public bool enabled { get => _enabled; set { _enabled = value; Refresh(); } }

        internal void Refresh()
        {
            bool active = gameObject.activeInHierarchy;
            if (active && !Awoken)
            {
                Awoken = true;
                Send("Awake");
            }
            bool live = active && _enabled && Awoken;
            if (live != Live)
            {
                Live = live;
                Send(live ? "OnEnable" : "OnDisable");
            }
        }

        // Messages are methods found by name, private or public.
        internal void Send(string message, params object[] args)
        {
            if (!Methods.TryGetValue((GetType(), message), out MethodInfo method))
            {
                method = Methods[(GetType(), message)] = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            try { method?.Invoke(this, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component, IEnumerable
    {
        internal Transform Parent;
        internal List<Transform> Children = new();
        public Vector3 localPosition;
        // Rotation is not inherited by children.
        public Quaternion rotation = Quaternion.identity;

        public Transform parent => Parent;
        public Vector3 position
        {
            // Parent scale is ignored too: the world position is the plain sum of local positions,
            // whereas Unity applies each parent's rotation and scale.
            get => Parent == null ? localPosition : Parent.position + localPosition;
            set => localPosition = Parent == null ? value : value - Parent.position;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 right => rotation * Vector3.right;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();

        // Keeps the world position.
        public void SetParent(Transform parent)
        {
            Vector3 world = position;
            (Parent == null ? Engine.Roots : Parent.Children).Remove(this);
            Attach(parent);
            position = world;
            gameObject.Wake();
        }

        internal void Attach(Transform parent)
        {
            Parent = parent;
            (parent == null ? Engine.Roots : parent.Children).Add(this);
        }
    }

    /// <summary>
    /// What the host calls: one frame, and setting a [SerializeField] field as Unity's scene loader does.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Transform> Roots = new();
        internal static readonly List<GameObject> Pending = new();

        internal static IEnumerable<T> Live<T>() => Roots.ToArray().SelectMany(r => r.gameObject.Tree())
            .Where(g => g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).ToList();

        static void SendAll(string message)
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
            {
                if (b.Live) { b.Send(message); }
            }
        }

        public static void Frame()
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
            {
                if (b.Live && !b.Started) { b.Started = true; b.Send("Start"); }
            }
            // FixedUpdate and the physics step run exactly once per frame here, while Unity runs
            // them zero or more times a frame to keep a fixed step.
            SendAll("FixedUpdate");
            Physics2D.Step(Time.fixedDeltaTime);
            SendAll("Update");
            SendAll("LateUpdate");
            foreach (GameObject g in Pending.ToList())
            {
                Remove(g);
            }
            Pending.Clear();
        }

        internal static void Remove(GameObject g)
        {
            if (g.Dead) { return; }
            foreach (GameObject o in g.Tree()) { o.Dead = true; }
            g.Wake();
            Transform parent = g.transform.parent;
            (parent == null ? Roots : parent.Children).Remove(g.transform);
        }

        public static T Set<T>(this T target, string field, object value) where T : Object
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) { info.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
