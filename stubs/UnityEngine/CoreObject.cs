// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, cloning and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class Object
    {
        private static int lastId;
        [NonSerialized] internal readonly int id = ++lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objName = "";

        public virtual string name { get { return objName; } set { objName = value; } }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = !Alive(a), bn = !Alive(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static Object Instantiate(Object original) { return Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        private static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // A null original throws NullReferenceException on this line; Unity throws an
                // ArgumentException saying the object to instantiate is null.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CloneTree(src, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                p.Value.CopyFrom(p.Key, map);
            }
            root.name = src.name + "(Clone)";
            root.transform.localPosition = position ?? src.transform.position;
            root.transform.localRotation = rotation ?? src.transform.rotation;
            foreach (GameObject go in root.SelfAndDescendants())
            {
                if (go.activeFlag)
                {
                    go.AwakeAll();
                }
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, activeFlag = src.activeFlag };
            map[src] = go;
            foreach (Component c in src.components)
            {
                Component d = c is Transform ? go.transform : go.Attach(c.GetType());
                map[c] = d;
                pairs.Add(new KeyValuePair<Component, Component>(c, d));
            }
            go.transform.SetParent(parent, false);
            foreach (Transform child in src.transform.children)
            {
                CloneTree(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        // Engine types copy every field not marked [NonSerialized]; game scripts copy Unity's serialized fields.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!engine && (f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)
                        || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))))
                    {
                        continue;
                    }
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object m) ? m : o;
            }
            Type t = v.GetType();
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    n.SetValue(Remap(a.GetValue(i), map), i);
                }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    n.Add(Remap(e, map));
                }
                return n;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && !t.Assembly.GetName().Name.StartsWith("System"))
            {
                object n = Activator.CreateInstance(t, true);
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }

        public static void Destroy(Object obj)
        {
            if (Alive(obj))
            {
                Host.pendingDestroy.Add(obj);
            }
        }

        public static void Destroy(Object obj, float delay)
        {
            if (Alive(obj))
            {
                Host.delayedDestroy.Add(new KeyValuePair<Object, double>(obj, Host.now + delay));
            }
        }

        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (!Alive(obj))
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                List<GameObject> tree = go.SelfAndDescendants();
                foreach (Component c in tree.SelectMany(g => g.components).ToArray())
                {
                    Component.Retire(c);
                }
                foreach (GameObject g in tree)
                {
                    g.Kill();
                }
            }
            else if (obj is Component c)
            {
                // Destroying a Transform does nothing here and logs nothing; Unity also keeps the
                // Transform but logs an error.
                if (!(c is Transform))
                {
                    c.gameObject.components.Remove(c);
                    Component.Retire(c);
                    c.destroyed = true;
                }
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            go.transform.root.gameObject.persistent = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Host.scene.ToArray())
            {
                // Only the object's own flag is checked, so a child under an inactive parent is
                // still found here; Unity skips it because it uses activeInHierarchy.
                if (!go.activeFlag)
                {
                    continue;
                }
                if (go is T g)
                {
                    found.Add(g);
                }
                foreach (Component c in go.components)
                {
                    if (c is T t)
                    {
                        found.Add(t);
                    }
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true, isAsset, persistent;
        private readonly Transform trans;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            trans = new Transform { go = this };
            components.Add(trans);
            Host.scene.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform { get { return trans; } }
        public bool active { get { return activeFlag; } set { SetActive(value); } }
        public bool activeSelf { get { return activeFlag; } }

        public void SetActive(bool value)
        {
            if (activeFlag == value)
            {
                return;
            }
            activeFlag = value;
            if (!value)
            {
                foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
                {
                    b.StopAllCoroutines();
                }
            }
            else if (!isAsset)
            {
                // Only this object's own scripts are awakened; Unity also awakens scripts on
                // active descendants when their parent becomes active.
                AwakeAll();
            }
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (GameObject g in SelfAndDescendants())
            {
                g.SetActive(state);
            }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && Alive(c))
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && Alive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            foreach (GameObject g in SelfAndDescendants())
            {
                // Each object's own flag is checked, so a child of an inactive parent counts as
                // active here; Unity uses activeInHierarchy.
                if (g.activeFlag)
                {
                    T c = g.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            foreach (GameObject g in SelfAndDescendants())
            {
                // The same per-object flag is used as in GetComponentInChildren, so children of
                // inactive parents are included here even when includeInactive is false; Unity
                // excludes them.
                if (includeInactive || g.activeFlag)
                {
                    foreach (Component c in g.components)
                    {
                        if (c is T t && Alive(c))
                        {
                            found.Add(t);
                        }
                    }
                }
            }
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            if (c is MonoBehaviour b && activeFlag && !isAsset)
            {
                Host.RunAwake(b);
            }
            return c;
        }

        /// <summary>
        /// Names are compared whole, so a name containing '/' only matches an object with that
        /// exact name; Unity treats '/' as a hierarchy path.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Host.scene)
            {
                if (go.activeFlag && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        internal void AwakeAll()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour b && !b.awoken && Alive(b))
                {
                    Host.RunAwake(b);
                }
            }
        }

        internal List<GameObject> SelfAndDescendants()
        {
            var list = new List<GameObject> { this };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].trans.children)
                {
                    list.Add(child.gameObject);
                }
            }
            return list;
        }

        internal void MakeAsset()
        {
            foreach (GameObject g in SelfAndDescendants())
            {
                if (!g.isAsset)
                {
                    g.isAsset = true;
                    Host.scene.Remove(g);
                    Host.assets.Add(g);
                }
            }
        }

        internal void Kill()
        {
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            destroyed = true;
            Host.scene.Remove(this);
            Host.assets.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public Renderer renderer { get { return go.renderer; } }
        public Collider collider { get { return go.collider; } }
        public Rigidbody rigidbody { get { return go.rigidbody; } }
        public Animation animation { get { return go.animation; } }
        public AudioSource audio { get { return go.audio; } }
        public Camera camera { get { return go.camera; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        internal virtual void CopyFrom(Component src, Dictionary<Object, Object> map) { CopyFields(src, this, map); }

        // Stops the script's coroutines and runs its OnDestroy (if it was awakened).
        internal static void Retire(Component c)
        {
            if (c is MonoBehaviour b && !b.destroyed)
            {
                b.StopAllCoroutines();
                if (b.awoken)
                {
                    Host.Call(b, "OnDestroy");
                }
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it runs no OnEnable or OnDisable at that moment,
        /// unlike Unity's property, which calls them immediately.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout = true;
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartNamed(methodName, false, null); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartNamed(methodName, true, value); }

        private Coroutine StartNamed(string methodName, bool hasArg, object arg)
        {
            MethodInfo m = Host.FindMethod(GetType(), methodName, hasArg ? 1 : 0);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name);
                return Coroutine.Done();
            }
            object result = Host.Invoke(m, this, hasArg ? new[] { arg } : null);
            return result is IEnumerator e ? Coroutine.Start(this, e, methodName) : Coroutine.Done();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in routines.ToArray())
            {
                if (c.tag == methodName)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in routines.ToArray())
            {
                c.Stop();
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // A running routine. Waits are: next frame (null/unknown), game time (WaitForSeconds), or another Coroutine.
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string tag;
        internal bool finished, stopped;
        private int resumeFrame;
        private double resumeTime;
        private Coroutine waitFor;

        private Coroutine()
        {
        }

        internal static Coroutine Done() { return new Coroutine { finished = true }; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string tag)
        {
            if (routine == null || !Object.Alive(owner) || !owner.gameObject.activeFlag)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object is inactive or destroyed");
                return Done();
            }
            var c = new Coroutine { owner = owner, routine = routine, tag = tag };
            all.Add(c);
            owner.routines.Add(c);
            c.Advance();
            return c;
        }

        internal static void ResumeAll()
        {
            foreach (Coroutine c in all.ToArray())
            {
                if (c.finished || c.stopped || Time.frameCount <= c.resumeFrame)
                {
                    continue;
                }
                if (c.waitFor != null ? c.waitFor.finished : Host.now + 1e-5 >= c.resumeTime)
                {
                    c.Advance();
                }
            }
        }

        private void Advance()
        {
            waitFor = null;
            resumeTime = 0;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (stopped)
            {
                return;
            }
            if (!more)
            {
                finished = true;
                Remove();
                foreach (Coroutine w in all.ToArray())
                {
                    if (w.waitFor == this && !w.stopped)
                    {
                        w.Advance();
                    }
                }
                return;
            }
            resumeFrame = Time.frameCount;
            object y = routine.Current;
            if (y is WaitForSeconds s)
            {
                resumeTime = Host.now + s.seconds;
            }
            else if (y is Coroutine c && !c.finished)
            {
                waitFor = c;
            }
        }

        internal void Stop()
        {
            stopped = true;
            Remove();
        }

        private void Remove()
        {
            all.Remove(this);
            owner.routines.Remove(this);
        }
    }
}
