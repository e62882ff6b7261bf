// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// coroutines and Instantiate. The life cycle itself is run by Host (Host.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model in memory. Each GameObject registers itself in Host.objects,
    /// and Destroy only queues into Host.destroyQueue. Activation, enabling and coroutine steps are
    /// handed to Host. Instantiate goes through Cloner in two passes: first it builds the objects
    /// and components, then it copies field values with references remapped onto the copies.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objectName = string.Empty;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        /// <summary>
        /// Uses the short type name, where Unity prints the full one, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj)
        {
            if (obj != null) Host.destroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            // Marks the root of a child's hierarchy as persistent, where Unity warns that
            // DontDestroyOnLoad only works for root objects and leaves a child alone.
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return Cloner.Clone(go, null);
            // A null original gets past this cast and fails on the next lines with a
            // NullReferenceException, where Unity throws an ArgumentException.
            Component comp = (Component)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Cloner.Clone(comp.gameObject, map);
            return map[comp];
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (T found in FindAll<T>()) return found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return new List<T>(FindAll<T>()).ToArray();
        }

        private static IEnumerable<T> FindAll<T>() where T : Object
        {
            foreach (GameObject go in Host.objects.ToArray())
            {
                if (go.isAsset || go.destroyed || !go.activeInHierarchy) continue;
                if (go is T self) yield return self;
                foreach (Component c in go.components.ToArray())
                    if (c is T t && !c.destroyed) yield return t;
            }
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true;
        [NonSerialized] internal bool persistent;
        [NonSerialized] internal bool isAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { owner = this });
            Host.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            Host.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.type) == null) AddComponent(req.type);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (activeInHierarchy) Host.Activate(this);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            Collect(results, false);
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            foreach (Transform child in transform.children)
                child.gameObject.Collect(list, includeInactive);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // The options argument is never read, so RequireReceiver and DontRequireReceiver act
            // alike, while in Unity only RequireReceiver reports a missing receiver.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed) Host.Invoke(mb, methodName, value);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { owner.GetComponentsInChildren(results); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb) Host.EnabledChanged(mb);
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, onEnableCalled, started;
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running coroutine: a stack of iterators, the top one waiting on what it last yielded.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float resumeTime;
        private Coroutine waitingFor;
        internal int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready { get { return Time.time >= resumeTime && (waitingFor == null || waitingFor.done); } }

        /// <summary>Runs the coroutine until it yields again or ends.</summary>
        internal void Step()
        {
            lastFrame = Host.FrameCount;
            waitingFor = null;
            while (!done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; stack.Clear(); }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                if (current is WaitForSeconds wait) resumeTime = Time.time + wait.seconds;
                else waitingFor = current as Coroutine;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public sealed class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Vector3 localPos;
        [NonSerialized] private Quaternion localRot = Quaternion.identity;
        [NonSerialized] private Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        public Vector3 position
        {
            get
            {
                if (parentTransform == null) return localPos;
                return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPos);
            }
            set
            {
                if (parentTransform == null) { localPos = value; return; }
                Vector3 local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                Vector3 s = parentTransform.lossyScale;
                localPos = new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            // Only position and rotation are restored; Unity also changes localScale so that the
            // world scale stays, which this stub leaves as it was.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
            Host.ActivationChanged(gameObject, was);
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    /// <summary>
    /// Instantiate: copies a hierarchy with its components. Stand-in components keep every field not marked
    /// [NonSerialized]; game scripts keep what Unity serializes (public or [SerializeField], not readonly). References
    /// into the copied hierarchy are pointed at the copy, in arrays and lists too.
    /// </summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            map = map ?? new Dictionary<Object, Object>();
            GameObject copy = CloneStructure(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component src) || src is Transform) continue;
                foreach (FieldInfo field in Fields(src.GetType()))
                    field.SetValue(pair.Value, CopyValue(field.GetValue(src), map));
                if (src is Behaviour b) ((Behaviour)pair.Value).enabledValue = b.enabledValue;
            }
            copy.name = original.name + "(Clone)";
            copy.transform.localPosition = original.transform.position;
            copy.transform.localRotation = original.transform.rotation;
            if (copy.activeInHierarchy) Host.Activate(copy);
            return copy;
        }

        private static GameObject CloneStructure(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(original.name);
            go.activeSelfValue = original.activeSelfValue;
            Transform t = go.transform, src = original.transform;
            t.localPosition = src.localPosition;
            t.localRotation = src.localRotation;
            t.localScale = src.localScale;
            t.parentTransform = parent;
            if (parent != null) parent.children.Add(t);
            map[original] = go;
            map[src] = t;
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in src.children) CloneStructure(child.gameObject, t, map);
            return go;
        }

        private static List<FieldInfo> Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            bool standIn = type.Assembly == typeof(Object).Assembly;
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    if (standIn || ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly)) list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj) return obj != null && map.TryGetValue(obj, out Object mapped) ? mapped : value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // Any other reference, such as an instance of a [Serializable] class or a Dictionary,
            // is shared by the original and the copy. Unity gives the copy its own serialized
            // instance and leaves fields of types it cannot serialize at their defaults.
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}
