// Stand-in for Unity (engine stand-in, see README.md): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    /// <summary>Base of every engine object. A destroyed object equals null and converts to false.</summary>
    public class Object
    {
        internal string m_Name = "";
        internal volatile bool isDestroyed;   // read by scripts' background threads through ==
        internal bool pendingDestroy;

        public string name
        {
            get => this is Component c ? c.go?.m_Name : m_Name;
            set { if (this is Component c) { if (!ReferenceEquals(c.go, null)) c.go.m_Name = value; } else m_Name = value; }
        }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.isDestroyed;
        public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object exists) => !Dead(exists);
        /// <summary>
        /// Compares references only, so a destroyed object's Equals(null) gives false here, unlike
        /// Unity, whose Equals treats a destroyed object as equal to null the way == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>Destroys at the end of the current frame (see Engine.Frame).</summary>
        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);
        public static void DontDestroyOnLoad(Object target) => SceneManager.KeepOnLoad(target);
        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original);

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Components on live objects that are active in the hierarchy, in creation order.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.allObjects.ToArray())
            {
                if (go.isDestroyed || !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (var c in go.components) if (c is T t && !c.isDestroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rt;
        internal SceneData ownScene;   // meaningful for root objects only
        internal bool m_Active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            rt = new RectTransform();
            rt.go = this;
            this.components.Add(rt);
            Engine.allObjects.Add(this);
            ownScene = SceneManager.SceneForNewObject();
            ownScene.roots.Add(this);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public Transform transform => rt;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (rt.m_Parent == null || rt.m_Parent.go.activeInHierarchy);
        /// <summary>
        /// Only sets the flag, whereas Unity also sends OnEnable or OnDisable to the object's
        /// behaviours when this changes their active state.
        /// </summary>
        public void SetActive(bool value) => m_Active = value;
        public Scene scene => new Scene(RootScene);
        internal SceneData RootScene { get { var t = (Transform)rt; while (t.m_Parent != null) t = t.m_Parent; return t.go.ownScene; } }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>Creates the component and runs its Awake at once. A Transform type returns the existing RectTransform.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return rt;
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            Engine.Attach(c, this);
            // Awake runs here even when the GameObject is inactive, unlike Unity, which holds
            // Awake back until the object first becomes active.
            Engine.SendMessage(c, Engine.Msg.Awake);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.isDestroyed) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.isDestroyed) list.Add(t);
            return list.ToArray();
        }

        /// <summary>Self first, then descendants depth-first in child order; inactive objects are skipped.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in rt.children.ToArray())
            {
                var found = child.go.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>"/Name" or "/A/B": from a root of a loaded scene; "Name": any active object; "A/B": a path from any object named A.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.HierarchyOrder())
            {
                if (go.m_Name != parts[0] || (rooted && go.rt.m_Parent != null)) continue;
                var t = parts.Length == 1 ? go.rt : go.rt.Find(string.Join("/", parts, 1, parts.Length - 1));
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal virtual void OnAttached() { }
        public GameObject gameObject => go;
        public Transform transform => go?.rt;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();

        /// <summary>Self, then each ancestor.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = go.rt; t != null; t = t.m_Parent)
            {
                var found = t.go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// There is no enabled flag in this stub, so this is true for any live behaviour on an
        /// object that is active in the hierarchy, where Unity also requires enabled.
        /// </summary>
        public bool isActiveAndEnabled => !isDestroyed && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal long bornFrame;   // Start waits until the frame after the one this was made in
    }

    /// <summary>Positions are plain offsets: world position = parent's position + localPosition.</summary>
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        /// <summary>
        /// The rotation argument is ignored because Transform here has no rotation, unlike Unity,
        /// which sets both.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) => this.position = position;
        public void Translate(Vector3 translation) => position += translation;
        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>worldPositionStays false keeps localPosition; true keeps the world position. The child goes last.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            for (var t = parent; t != null; t = t.m_Parent) if (ReferenceEquals(t, this)) return;
            var world = position;
            var scene = go.RootScene;
            if (m_Parent != null) m_Parent.children.Remove(this); else go.ownScene?.roots.Remove(go);
            m_Parent = parent;
            if (parent != null) parent.children.Add(this);
            else { go.ownScene = scene; scene?.roots.Add(go); }
            if (worldPositionStays) position = world;
        }

        /// <summary>A direct child by name, or a "a/b" path of children (inactive ones included).</summary>
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
        /// <summary>
        /// pivot, anchoredPosition, offsetMin and offsetMax are plain fields that rect never reads,
        /// whereas in Unity changing them moves or resizes the rect.
        /// </summary>
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin;
        public Vector2 offsetMax;

        /// <summary>Centred on position, sizeDelta wide and high; what pointer hits are tested against.</summary>
        public Rect rect { get { var p = position; return new Rect(p.x - sizeDelta.x / 2f, p.y - sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }
    }

#pragma warning disable SYSLIB0050 // [Serializable] / [NonSerialized] are what Unity's serializer looks at
    /// <summary>Instantiate: new objects and components, public/[SerializeField] fields copied, references into the copied
    /// hierarchy (also inside arrays, List&lt;T&gt;, [Serializable] classes and UnityEvent listeners) pointing at the copies.</summary>
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        const int MaxDepth = 10;

        public static T Clone<T>(T original) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component src, Component dst)>();
            var root = CopyTree(srcGo, null, map, pairs);
            root.name = srcGo.name + "(Clone)";
            foreach (var (s, d) in pairs) CopyFields(s, d, map, 0);
            // Awake goes to every copied behaviour, inactive objects included, unlike Unity, which
            // gives Awake only to copies on active objects.
            foreach (var (s, d) in pairs) Engine.SendMessage(d, Engine.Msg.Awake);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, GameObject parentCopy, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name);
            g.m_Active = src.m_Active;
            map[src] = g;
            map[src.rt] = g.rt;
            pairs.Add((src.rt, g.rt));
            if (parentCopy != null) g.rt.SetParent(parentCopy.rt, false);
            foreach (var c in src.components.ToArray())
            {
                if (ReferenceEquals(c, src.rt) || c.isDestroyed) continue;
                Component d;
                try { d = (Component)Activator.CreateInstance(c.GetType(), true); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                Engine.Attach(d, g);
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var child in src.rt.children.ToArray())
                if (!child.go.isDestroyed) CopyTree(child.go, g, map, pairs);
            return g;
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                            list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Remap(f.GetValue(src), map, depth));
        }

        internal static object Remap(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case UnityEventBase e: return e.CopyRebound(map);
                case Array a when a.Rank == 1:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map, depth), i);
                    return arr;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(Remap(item, map, depth));
                return list;
            }
            // [Serializable] classes of the game or the engine are copied field by field, like Unity does.
            if (depth < MaxDepth && type.IsClass && (type.Attributes & TypeAttributes.Serializable) != 0
                && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly
                && !(type.Namespace ?? "").StartsWith("System"))
            {
                object copy;
                try { copy = Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { copy = RuntimeHelpers.GetUninitializedObject(type); }
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            // Any other reference, such as a Dictionary or an object of a class without
            // [Serializable], is shared with the original, whereas Unity leaves such a field on
            // the clone as the new instance set it.
            return v;
        }
    }
#pragma warning restore SYSLIB0050
}
