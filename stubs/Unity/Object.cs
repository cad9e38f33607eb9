// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject): not the engine, just enough to run the plugin.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private static readonly Dictionary<int, Object> byId = new Dictionary<int, Object>();
        private int id;
        internal bool destroyed;

        public Object()
        {
            id = ++nextId;
            byId[id] = this;
        }

        public virtual string name { get; set; } = "";
        public int GetInstanceID() => id;

        internal static Object FindObjectFromInstanceID(int id) => byId.TryGetValue(id, out Object o) && !o.destroyed ? o : null;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = !a, bn = !b;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && !this;
        public override int GetHashCode() => id;

        internal void MarkDestroyed()
        {
            destroyed = true;
            byId.Remove(id);
        }

        // Marks a root as an asset: no lifecycle messages for it or anything under it.
        internal static GameObject MarkAsset(GameObject go)
        {
            go.isAsset = true;
            Engine.RefreshTree(go);
            return go;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Clone(original, parent, false, default, default);

        private static Object Clone(Object original, Transform parent, bool place, Vector3 position, Quaternion rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null)
            {
                // For an object that is neither a GameObject nor a component, this makes a shallow
                // memberwise copy of every field, whereas Unity's Instantiate copies only the
                // object's serialized data.
                var copy = (Object)original.MemberwiseClone();
                byId[copy.id = ++nextId] = copy;
                copy.name += "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = Cloner.CopyTree(source, map);
            clone.name = source.name + "(Clone)"; // built as an asset (quietly), brought to life below
            Cloner.CopyFields(map);
            if (parent) clone.transform.SetParent(parent, false);
            if (place) clone.transform.SetPositionAndRotation(position, rotation);
            clone.isAsset = false;
            Engine.RefreshTree(clone);
            return map[original];
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            // Any other object is destroyed at once here, while Unity delays the actual
            // destruction of every object until after the current Update loop.
            if (obj is GameObject || obj is Component) Engine.ScheduleDestroy(obj, t);
            else obj.MarkDestroyed();
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj) Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).transform.root.gameObject.kept = true;
    }

    // Instantiate's deep copy: the hierarchy, every component field, references inside the copied hierarchy remapped.
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { isAsset = true, activeSelfField = src.activeSelfField, layer = src.layer };
            Transform s = src.transform, t = go.transform;
            map[src] = go;
            map[s] = t;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in s.children)
            {
                GameObject c = CopyTree(child.gameObject, map);
                c.transform.SetParent(t, false);
                c.isAsset = false;
            }
            return go;
        }

        /// <summary>
        /// Every instance field, public or private, serialized or not, is copied from the original
        /// to the clone, including delegates and collections. Unity's Instantiate carries over only
        /// serialized fields and leaves the rest at the values the new object's constructor gives.
        /// </summary>
        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                    foreach (FieldInfo f in Fields(c.GetType()))
                        f.SetValue(pair.Value, CopyValue(f.GetValue(c), map));
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[type] = list.ToArray();
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                case string _:
                case Delegate _:
                    return v;
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    if (a.GetType().GetElementType().IsPrimitive) return a.Clone();
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(arr.GetValue(i), map), i);
                    return arr;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsGenericType)
            {
                Type g = t.GetGenericTypeDefinition();
                if (g == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(t);
                    foreach (object e in (IList)v) list.Add(CopyValue(e, map));
                    return list;
                }
                // Private collections are per object: give the copy its own.
                if (g == typeof(Dictionary<,>) || g == typeof(HashSet<>)) return Activator.CreateInstance(t, v);
            }
            if (t.IsValueType && t.Namespace != "System")
            {
                foreach (FieldInfo f in Fields(t)) f.SetValue(v, CopyValue(f.GetValue(v), map)); // v is a fresh box
                return v;
            }
            return v;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, kept;
        internal bool activeSelfField = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new Transform());
            Engine.gameObjects.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsLive => !destroyed && !transform.root.gameObject.isAsset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            activeSelfField = value;
            Engine.RefreshTree(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.Register(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb) mb.Refresh();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject g, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            result.AddRange(g.components.OfType<T>());
            foreach (Transform child in g.transform.children) Collect(child.gameObject, includeInactive, result);
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go?.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                (this as MonoBehaviour)?.Refresh();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableSent, started, destroyQueued;
        internal int order, seq;

        internal bool Running => enableSent && !destroyed;

        // Brings the lifecycle in line with whether the object is live and the behaviour enabled.
        internal void Refresh()
        {
            if (destroyed || destroyQueued) return;
            bool live = go.IsLive;
            if (live && !awoken)
            {
                awoken = true;
                Engine.Send(this, "Awake");
                if (destroyed) return;
                live = go.IsLive;
            }
            bool run = live && enabledField;
            if (run == enableSent) return;
            enableSent = run;
            Engine.Send(this, run ? "OnEnable" : "OnDisable");
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity sends Awake and OnEnable to a newly created ScriptableObject. Here the instance is
        /// only constructed and gets no lifecycle messages.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }
}
