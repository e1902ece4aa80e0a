// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): components on game objects, their life cycle driven by Engine, cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private int instanceId = nextId++;
        internal bool destroyed;

        /// <summary>Instantiate of an asset that is not a game object: a shallow copy.</summary>
        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = nextId++;
            return copy;
        }

        public virtual string name { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj)
        {
            if (obj)
                Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
                Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, position, rotation);
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.Objects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed)
                        found.Add(c);
            }
            return found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
        }

        public static Object[] FindSceneObjectsOfType(Type type)
        {
            return FindObjectsOfType(type);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        private Transform transformValue;

        public string tag = "Untagged";

        public GameObject(string name) : this(name, true)
        {
        }

        // A clone is built before its components wake; Cloner wakes them when the tree is whole.
        internal GameObject(string name, bool register)
        {
            this.name = name;
            transformValue = new Transform();
            transformValue.Attach(this);
            components.Add(transformValue);
            if (register)
                Engine.Register(this);
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfValue)
                        return false;
                return true;
            }
        }

        /// <summary>Unity 3's flag: reads as activeInHierarchy, sets this object alone.</summary>
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            Engine.ActiveChanged(this, wasActive);
        }

        public void SetActiveRecursively(bool value)
        {
            foreach (Transform t in transform.AllInTree())
            {
                if (t.gameObject.activeSelfValue != value)
                {
                    bool wasActive = t.gameObject.activeInHierarchy;
                    t.gameObject.activeSelfValue = value;
                    Engine.ActiveChanged(t.gameObject, wasActive);
                }
            }
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            AttachComponent(c);
            Engine.Wake(c);
            return c;
        }

        public Component AddComponent(string className)
        {
            Type type = Type.GetType("UnityEngine." + className);
            if (type == null)
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                    type = type ?? a.GetType(className);
            return AddComponent(type);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal void AttachComponent(Component c)
        {
            c.Attach(this);
            components.Add(c);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>() where T : Component
        {
            return components.FindAll(c => c is T && !c.destroyed).ConvertAll(c => (T)c).ToArray();
        }

        public Component GetComponentInChildren(Type type)
        {
            foreach (Transform t in transform.AllInTree())
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return (T)GetComponentInChildren(typeof(T));
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Transform t in transform.AllInTree())
                if (t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // Receivers are called even when this object is inactive, unlike Unity's SendMessage,
            // which sends no message to an inactive game object; BroadcastMessage below does skip
            // inactive objects.
            foreach (Component c in components.ToArray())
                received |= Messages.Invoke(c, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in transform.AllInTree())
                if (t.gameObject.activeInHierarchy)
                    foreach (Component c in t.gameObject.components.ToArray())
                        received |= Messages.Invoke(c, methodName, null);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver! (" + name + ")");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in Engine.Objects())
                {
                    if (root.transform.parent != null || root.name != parts[0] || !root.activeInHierarchy)
                        continue;
                    Transform t = root.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                    if (parts.Length == 1)
                        return root;
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.Objects())
                if (go.name == name && go.activeInHierarchy)
                    return go;
            return null;
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                    owner.name = value;
                else
                    base.name = value;
            }
        }

        public Renderer renderer { get { return owner.renderer; } }
        public Animation animation { get { return owner.animation; } }
        public AudioSource audio { get { return owner.audio; } }
        public Camera camera { get { return owner.camera; } }
        public Collider collider { get { return owner.collider; } }
        public NetworkView networkView { get { return owner.networkView; } }

        public Component GetComponent(Type type) { return owner.GetComponent(type); }
        public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { owner.BroadcastMessage(methodName, options); }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                    Messages.Invoke(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The coroutine starts even when the behaviour's object is inactive, unlike Unity,
            // which refuses to start a coroutine on an inactive game object and logs an error.
            Coroutine c = new Coroutine(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new object[1];
            Coroutine c = StartCoroutine((IEnumerator)m.Invoke(this, args));
            c.methodName = methodName;
            return c;
        }

        /// <summary>Stops the coroutines that were started by that name.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in coroutines)
                if (c.methodName == methodName)
                    c.done = true;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    /// <summary>A running coroutine; what it waits for is in its current yield value.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal string methodName;
        internal int lastFrame = -1;
        private object waitFor;

        internal Coroutine(IEnumerator routine)
        {
            if (routine != null)
                stack.Push(routine);
            else
                done = true;
        }

        internal bool Ready()
        {
            if (waitFor == null)
                return true;
            WaitForSeconds w = waitFor as WaitForSeconds;
            if (w != null)
                return Time.time >= w.until;
            Coroutine c = waitFor as Coroutine;
            if (c != null)
                return c.done;
            WWW www = waitFor as WWW;
            if (www != null)
                return www.isDone;
            AsyncOperation op = waitFor as AsyncOperation;
            if (op != null)
                return op.isDone;
            return true;
        }

        internal void Step()
        {
            while (!done && stack.Count > 0)
            {
                if (!Ready())
                    return;
                waitFor = null;
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                WaitForSeconds w = current as WaitForSeconds;
                if (w != null)
                    w.until = Time.time + w.seconds;
                // null, 0 and anything else wait for the next frame.
                bool waits = w != null || current is Coroutine || current is WWW || current is AsyncOperation;
                waitFor = waits ? current : null;
                lastFrame = Time.frameCount;
                return;
            }
            done = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Calls methods by name as Unity's messages do, private ones included.</summary>
    internal static class Messages
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> found = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (found.TryGetValue(key, out method))
                return method;
            for (Type t = type; t != null && t != typeof(Component) && method == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1)
                        method = m;
            found[key] = method;
            return method;
        }

        /// <summary>Returns whether the component had the method.</summary>
        internal static bool Invoke(Component c, string name, object arg)
        {
            if (c == null || c.destroyed || !(c is MonoBehaviour))
                return false;
            MethodInfo m = Find(c.GetType(), name);
            if (m == null)
                return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { arg };
            try
            {
                object result = m.Invoke(c, args);
                if (result is IEnumerator routine)
                    ((MonoBehaviour)c).StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}
