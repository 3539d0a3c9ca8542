// Stand-in for Unity's object model (not the real engine): objects, game objects, components, transforms and MonoBehaviours with their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Every object joins the shared live list when built and leaves it only on immediate
    /// destruction, while Destroy just queues it with a due time; MonoBehaviour messages, found by
    /// reflection, follow activation as it spreads down the transform tree.
    /// </summary>
    public enum FindObjectsSortMode { None }

    public partial class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        internal static readonly List<(Object obj, float due)> PendingDestroy = new List<(Object, float)>();
        static int _nextId;
        internal bool destroyed;
        string _name = "";
        readonly int _id = System.Threading.Interlocked.Increment(ref _nextId);

        protected Object() { lock (Live) Live.Add(this); }

        public int GetInstanceID() => _id;

        public virtual string name { get => _name; set => _name = value ?? ""; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().Name})";

        // Destroyed at the end of the frame (after t seconds), as Unity does.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj && !PendingDestroy.Any(p => ReferenceEquals(p.obj, obj))) PendingDestroy.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            obj.OnDestroyObject();
            obj.destroyed = true;
            lock (Live) Live.Remove(obj);
        }

        internal virtual void OnDestroyObject() { }

        internal static List<T> LiveOf<T>() { lock (Live) return Live.OfType<T>().ToList(); }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            LiveOf<T>().Where(o => o && (o is not Component c || c.gameObject.activeInHierarchy)
                && (o is not GameObject g || g.activeInHierarchy)).ToArray();
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.Attach(this);
            foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool before = activeInHierarchy;
            _active = value;
            if (before != activeInHierarchy) transform.HierarchyActiveChanged(!before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Awake runs here when the object is active, but RequireComponent attributes are not
            // read, so required components are not added the way Unity adds them.
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T found) return found;
            return default;
        }

        internal override void OnDestroyObject()
        {
            foreach (var child in transform.children.ToList()) DestroyImmediate(child.gameObject);
            foreach (var c in components.ToList()) if (c is not Transform) DestroyImmediate(c);
            transform.SetParent(null, false);
            transform.destroyed = true;
            lock (Live) Live.Remove(transform);
        }
    }

    public partial class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal void Attach(GameObject owner) { gameObject = owner; owner.components.Add(this); }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal override void OnDestroyObject()
        {
            if (this is Transform) { DestroyImmediate(gameObject); return; }
            if (this is MonoBehaviour mb) mb.Teardown();
            gameObject.components.Remove(this);
        }
    }

    public partial class Behaviour : Component
    {
        bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb.awake && gameObject.activeInHierarchy) mb.Send(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public partial class Transform : Component, IEnumerable
    {
        // Bumped on every change of any transform, so colliders can keep their world bounds until something moves.
        internal static int Version;
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        Vector3 _localPosition, _localScale = Vector3.one;
        Quaternion _localRotation = Quaternion.identity;
        public Vector3 localPosition { get => _localPosition; set { _localPosition = value; Version++; } }
        public Quaternion localRotation { get => _localRotation; set { _localRotation = value; Version++; } }
        public Vector3 localScale { get => _localScale; set { _localScale = value; Version++; } }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 pos = position; Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            Version++;
            // Only position and rotation are restored when worldPositionStays is true; Unity also
            // adjusts the local scale to keep the world scale.
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (wasActive != gameObject.activeInHierarchy) HierarchyActiveChanged(!wasActive);
        }

        /// <summary>
        /// Root transforms always report index 0 and ignore SetSiblingIndex, whereas Unity orders
        /// root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return _parent == null ? v : _parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint(p)) - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        // Wakes or enables/disables the MonoBehaviours below when this subtree becomes active or inactive.
        internal void HierarchyActiveChanged(bool nowActive)
        {
            if (!gameObject.activeSelf) return;
            foreach (var c in gameObject.components.ToList())
                if (c is MonoBehaviour mb)
                {
                    if (nowActive && !mb.awake) mb.Wake();
                    else if (mb.awake && mb.enabled) mb.Send(nowActive ? "OnEnable" : "OnDisable");
                }
            foreach (var child in children.ToList()) child.HierarchyActiveChanged(nowActive);
        }
    }

    public partial class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool awake, started;

        internal void Send(string message)
        {
            var type = GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal void Wake()
        {
            awake = true;
            Send("Awake");
            if (enabled && gameObject.activeInHierarchy) Send("OnEnable");
        }

        internal void Teardown()
        {
            coroutines.Clear();
            if (!awake) return;
            if (enabled && gameObject.activeInHierarchy) Send("OnDisable");
            Send("OnDestroy");
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even on an inactive object; Unity refuses to start it there and
            // logs an error.
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.done = true; coroutines.Remove(routine); } }
    }

    // A running IEnumerator: the host steps it once a frame; it honours null, nested IEnumerators and Coroutines.
    public sealed partial class Coroutine
    {
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        readonly MonoBehaviour _owner;
        int _steppedFrame = -1;
        Coroutine _waitFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _stack.Push(routine); }

        internal void Step()
        {
            if (done || _steppedFrame == Time.frameCount || (_waitFor != null && !_waitFor.done)) return;
            _steppedFrame = Time.frameCount;
            _waitFor = null;
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(); return; }
                if (!moved) { _stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: _stack.Push(nested); continue;
                    case Coroutine c: _waitFor = c; return;
                    // Any other yielded value only pauses until the next frame's step, whereas
                    // Unity gives YieldInstruction values such as WaitForFixedUpdate their own
                    // timing.
                    default: return;
                }
            }
            Finish();
        }

        void Finish() { done = true; _owner.coroutines.Remove(this); }
    }
}
