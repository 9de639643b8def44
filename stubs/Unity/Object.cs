// Stand-in for the Unity engine (not a rebuilt engine): scene objects, components, their copies and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }
        protected virtual bool Alive => !destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => a is null || !a.Alive ? b is null || !b.Alive : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// The sort mode is ignored here, so results come in list order; Unity sorts by instance ID
        /// when given InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) =>
            GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>
        /// Destruction is immediate here and sends no OnDisable or OnDestroy; Unity defers it to
        /// the end of the frame and sends both.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is Component c) { c.gameObject.components.Remove(c); c.destroyed = true; return; }
            var go = (GameObject)o;
            go.transform.parent?.children.Remove(go.transform);
            Remove(go);
        }
        static void Remove(GameObject go)
        {
            go.destroyed = true;
            GameObject.all.Remove(go);
            foreach (var child in go.transform.children) Remove(child.gameObject);
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        // Copies the whole hierarchy: new components whose field initializers run, other fields copied,
        // references into the copied hierarchy pointed at the copies, lists copied.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copy = Copy(root, parent, map);
            foreach (var (from, to) in map)
                if (to is Component && to is not Transform) CopyFields(from, to, map);
            copy.name = root.name + "(Clone)";
            PlayerLoop.Enable(copy);
            return (T)map[original];
        }
        static GameObject Copy(GameObject from, Transform parent, Dictionary<Object, Object> map)
        {
            var to = new GameObject(from.name) { layer = from.layer, active = from.active };
            to.transform.localPosition = from.transform.localPosition;
            to.transform.localRotation = from.transform.localRotation;
            to.transform.Attach(parent);
            map[from] = to;
            map[from.transform] = to.transform;
            foreach (var c in from.components.Where(c => c is not Transform))
                map[c] = to.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in from.transform.children) Copy(child.gameObject, to.transform, map);
            return to;
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly) f.SetValue(to, Clone(f.GetValue(from), map));
        }
        static object Clone(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++) n.SetValue(Clone(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in l) n.Add(Clone(e, map));
                return n;
            }
            if (v is not null and not string and not Delegate && v.GetType().IsClass && v.GetType().IsDefined(typeof(SerializableAttribute), false))
            {
                var n = Activator.CreateInstance(v.GetType(), true);
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        internal bool active = true;
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = Attach(new Transform());
            all.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Turning an object off sends no OnDisable here, unlike Unity; only turning it on sends
        /// Awake and OnEnable.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was) PlayerLoop.Enable(this);
        }

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component, new()
        {
            var c = Attach(new T());
            if (activeInHierarchy) PlayerLoop.Wake(c);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal bool awake, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        protected override bool Alive => !destroyed && !gameObject.destroyed;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    /// <summary>
    /// This Behaviour has no enabled flag, unlike Unity's, so a component runs whenever its object
    /// is active in the hierarchy.
    /// </summary>
    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object { }
    public class Texture2D : Object { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }
        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        internal void Attach(Transform p)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
        // Keeps the world pose, as Unity's SetParent does.
        public void SetParent(Transform p)
        {
            var (pos, rot) = (position, rotation);
            Attach(p);
            (position, rotation) = (pos, rot);
        }
        /// <summary>
        /// Only direct children are matched, by exact name; Unity's Find also takes a
        /// slash-separated path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
    }

    // Runs Unity's messages, found by reflection up the class chain, private ones included.
    public static class PlayerLoop
    {
        public static event Action AfterFixedUpdate;
        static readonly Dictionary<(Type, string), MethodInfo> found = new();

        static void Send(Component c, string message)
        {
            var type = c.GetType();
            if (!found.TryGetValue((type, message), out var m))
            {
                for (var t = type; m == null && t != typeof(Component); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                found[(type, message)] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
        internal static void Wake(Component c)
        {
            if (!c.awake) { c.awake = true; Send(c, "Awake"); }
            Send(c, "OnEnable");
        }
        internal static void Enable(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) Wake(c);
            foreach (var child in go.transform.children.ToList()) Enable(child.gameObject);
        }
        static void Each(string message)
        {
            foreach (var c in Object.FindObjectsByType<Component>(FindObjectsSortMode.None))
                if (c.started && c != null && c.gameObject.activeInHierarchy) Send(c, message);
        }

        // One frame: Start where due, FixedUpdate, the hooks after physics (the network tick), Update, LateUpdate.
        public static void RunFrame()
        {
            foreach (var c in Object.FindObjectsByType<Component>(FindObjectsSortMode.None).Where(c => !c.started))
            {
                c.started = true;
                Send(c, "Start");
            }
            // Exactly one FixedUpdate runs per frame here; Unity runs as many as fixed time steps
            // fit the frame, possibly none.
            Each("FixedUpdate");
            AfterFixedUpdate?.Invoke();
            Each("Update");
            Each("LateUpdate");
        }

        // A new play session: no objects, no input, no saved prefs.
        public static void Reset()
        {
            GameObject.all.Clear();
            AfterFixedUpdate = null;
            Input.held.Clear();
            Input.pressed.Clear();
            Input.axes.Clear();
            PlayerPrefs.values.Clear();
            Cursor.lockState = CursorLockMode.None;
        }
    }
}
