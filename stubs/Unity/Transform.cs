// Stand-in for UnityEngine.Transform (hierarchy, world = parent * local) and the engine's frame loop (Engine, stand-in only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        private Quaternion lr = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get => lr; set => lr = value.normalized; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parentField is null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField is null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField is null ? lr : parentField.rotation * lr;
            set => localRotation = parentField is null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField is null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root => parentField is null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = p is null ? scale : Divide(scale, p.lossyScale);
            }
            Engine.RefreshTree(gameObject);
        }

        internal void Detach()
        {
            parentField?.children.Remove(this);
            parentField = null;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + lr * Vector3.Scale(localScale, p);
            return parentField is null ? v : parentField.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentField is null ? p : parentField.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(lr) * (v - localPosition), localScale);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        private static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }

    // The loop the host drives. One Tick is one frame of Time.fixedDeltaTime.
    public static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, double>> delayed = new List<KeyValuePair<Object, double>>();
        private static List<Object> endOfFrame = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static bool dirty;
        private static int nextSeq;

        public static GameObject[] Roots =>
            gameObjects.Where(g => !g.destroyed && g.transform.parent is null && !g.isAsset && g.activeSelf).ToArray();

        public static void Tick()
        {
            // Each tick runs FixedUpdate and the physics step exactly once and advances time by
            // Time.fixedDeltaTime, whereas Unity runs the fixed step zero or more times per frame
            // depending on elapsed time.
            Input.BeginFrame();
            Time.now += Time.fixedDeltaTime;
            Phase("FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            Phase("Update");
            Phase("LateUpdate");
            for (int i = 0; i < delayed.Count; i++)
                if (delayed[i].Value <= Time.now + 1e-6)
                {
                    endOfFrame.Add(delayed[i].Key);
                    delayed.RemoveAt(i--);
                }
            while (endOfFrame.Count > 0)
            {
                List<Object> batch = endOfFrame;
                endOfFrame = new List<Object>();
                foreach (Object o in batch) DestroyNow(o);
            }
            Input.EndFrame();
        }

        // Destroys every scene root (active or not) at once, but those kept by DontDestroyOnLoad.
        public static void Clear()
        {
            foreach (GameObject g in gameObjects.Where(g => g.transform.parent is null && !g.isAsset && !g.kept).ToList()) DestroyNow(g);
            delayed.Clear();
            endOfFrame.Clear();
        }

        internal static void Register(MonoBehaviour mb)
        {
            var attr = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder), true);
            mb.order = attr?.order ?? 0;
            mb.seq = nextSeq++;
            behaviours.Add(mb);
            dirty = true;
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                (c as MonoBehaviour)?.Refresh();
            foreach (Transform child in g.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        private static MonoBehaviour[] Snapshot()
        {
            if (dirty)
            {
                behaviours.RemoveAll(b => b.destroyed);
                behaviours.Sort((a, b) => a.order != b.order ? a.order.CompareTo(b.order) : a.seq.CompareTo(b.seq));
                dirty = false;
            }
            return behaviours.ToArray();
        }

        // Pending Starts first (also for what those Starts create), then the message on every started, running behaviour.
        private static void Phase(string message)
        {
            for (bool any = message != "LateUpdate"; any;)
            {
                any = false;
                foreach (MonoBehaviour b in Snapshot())
                    if (b.Running && !b.started)
                    {
                        b.started = any = true;
                        Send(b, "Start");
                    }
            }
            foreach (MonoBehaviour b in Snapshot())
                if (b.Running && b.started) Send(b, message);
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = m;
            }
            try
            {
                // Only parameterless methods are found. A Start that returns IEnumerator is called
                // but its enumerator is dropped, so its body never runs, whereas Unity runs it as
                // a coroutine.
                m?.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0f) endOfFrame.Add(obj);
            else delayed.Add(new KeyValuePair<Object, double>(obj, Time.now + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case Transform _:
                    Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
                    return;
                case GameObject g:
                    MonoBehaviour[] all = g.GetComponentsInChildren<MonoBehaviour>(true);
                    foreach (MonoBehaviour mb in all) mb.destroyQueued = true;
                    foreach (MonoBehaviour mb in all) Disable(mb);
                    foreach (MonoBehaviour mb in all)
                        if (mb.awoken) Send(mb, "OnDestroy");
                    g.transform.Detach();
                    Kill(g);
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        m.destroyQueued = true;
                        Disable(m);
                        if (m.awoken) Send(m, "OnDestroy");
                    }
                    c.gameObject.components.Remove(c);
                    c.MarkDestroyed();
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
            dirty = true;
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.enableSent) return;
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }

        private static void Kill(GameObject g)
        {
            foreach (Transform child in g.transform.children) Kill(child.gameObject);
            foreach (Component c in g.components) c.MarkDestroyed();
            g.MarkDestroyed();
            gameObjects.Remove(g);
        }
    }
}
