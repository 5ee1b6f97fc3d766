// Stand-in for the Unity engine: objects, game objects, components, behaviours, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        /// <summary>
        /// Plain reference equality, unlike Unity, where a destroyed object also Equals null, as it
        /// does with ==.
        /// </summary>
        public override bool Equals(object o) { return base.Equals(o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj)
        {
            if (obj) Engine.toDestroy.Add(obj);
        }

        /// <summary>
        /// The flag is set on the owning object whether or not it has a parent, unlike Unity, which
        /// keeps only root objects and warns for the others.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            (obj as GameObject ?? ((Component)obj).gameObject).kept = true;
        }

        // Copies the object with its children and components; references into the copied tree go to the copies.
        public static Object Instantiate(Object original)
        {
            var comp = original as Component;
            var map = new Dictionary<Object, Object>();
            var originals = new List<Component>();
            var copy = Copy(comp != null ? comp.gameObject : (GameObject)original, map, originals);
            copy.name += "(Clone)";
            foreach (var c in originals)
                CopyFields(c, (Component)map[c], map);
            Engine.Refresh(copy);
            return comp != null ? map[comp] : copy;
        }

        static GameObject Copy(GameObject src, Dictionary<Object, Object> map, List<Component> originals)
        {
            var dst = new GameObject(src.name) { active = src.active };
            Transform s = src.transform, t = dst.transform;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            map[src] = dst;
            map[s] = t;
            foreach (var c in src.components)
                if (!(c is Transform)) {
                    map[c] = dst.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                    originals.Add(c);
                }
            foreach (var child in s.children) {
                var ct = Copy(child.gameObject, map, originals).transform;
                ct.parentT = t;
                t.children.Add(ct);
            }
            return dst;
        }

        static readonly HashSet<Type> EngineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };

        /// <summary>
        /// Copies every instance field declared below the engine base types, public or private,
        /// serialized or not, unlike Unity, which copies only serialized fields.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); !EngineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, Remap(f.GetValue(from), map));
            if (from is Behaviour)
                ((Behaviour)to).isEnabled = ((Behaviour)from).isEnabled;
        }

        // Arrays and lists are copied, so the copy never shares them with the original.
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o;
            if ((o = v as Object) != null)
                return map.TryGetValue(o, out var c) ? c : o;
            var a = v as Array;
            if (a != null) {
                var n = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
                return n;
            }
            if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in (IList)v) n.Add(Remap(e, map));
                return n;
            }
            return v;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, kept;
        readonly Transform ownTransform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.all.Add(this);
            ownTransform = (Transform)Attach(new Transform());
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (ReferenceEquals(ownTransform.parentT, null) || ownTransform.parentT.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (value == active) return;
            active = value;
            Engine.Refresh(this);
        }

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            (c as MonoBehaviour)?.SyncState();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }

        void Collect<T>(List<T> l, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            l.AddRange(components.OfType<T>());
            foreach (var t in ownTransform.children) t.gameObject.Collect(l, includeInactive);
        }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        // Calls methodName on every component, with value when the method takes one parameter.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in components.ToArray()) received |= Engine.Send(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName, SendMessageOptions options) { owner.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { owner.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                (this as MonoBehaviour)?.SyncState();
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutine waitFor;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool wasAwoken, running, hasStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            Engine.Step(co);
            if (!co.done) Engine.coroutines.Add(co);
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.coroutines)
                if (ReferenceEquals(co.owner, this)) co.done = true;
        }

        // Sends Awake on the first activation, then OnEnable/OnDisable as activity and enabled change.
        internal void SyncState()
        {
            if (destroyed || Engine.building) return;
            if (!wasAwoken && owner.activeInHierarchy) {
                wasAwoken = true;
                Engine.Send(this, "Awake");
            }
            bool want = !destroyed && isEnabled && owner.activeInHierarchy;
            if (want == running) return;
            running = want;
            if (!owner.activeInHierarchy) StopAllCoroutines();
            Engine.Send(this, want ? "OnEnable" : "OnDisable");
        }
    }
}
