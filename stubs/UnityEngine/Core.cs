// Stand-in for the Unity engine: the object model (Object, GameObject, components, Transform), camera, colliders, coroutine waits, input, time, log, resources and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string nm;
        internal bool destroyed;
        public virtual string name { get => nm; set => nm = value; }
        static bool Dead(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";
        internal Object Copy() => (Object)MemberwiseClone();

        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static void Destroy(Object obj) { if (!Dead(obj)) Engine.toDestroy.Add(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            // For a child object the whole root is kept across loads, unlike Unity, which applies
            // DontDestroyOnLoad only to root objects.
            if (g != null) g.tr.root.go.ddol = true;
        }
        public static T FindObjectOfType<T>() where T : Object => Engine.Active().SelectMany(g => g.comps).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Active().SelectMany(g => g.comps).OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) { var o = (ScriptableObject)Activator.CreateInstance(type, true); o.name = ""; return o; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool self = true, asset, hold, ddol;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Born(this);
            tr = new Transform();
            Engine.Attach(this, tr);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (tr.par is null || tr.par.go.activeInHierarchy);
        public void SetActive(bool value) { if (self == value) return; self = value; Engine.Sync(this); }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(tr is RectTransform)) ToRect();
            if (typeof(Transform).IsAssignableFrom(type)) return tr;
            if (Engine.cloning == 0)
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (var t in r.types) if (GetComponent(t) is null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.Attach(this, c);
            Engine.SyncComponent(c);
            return c;
        }

        void ToRect()
        {
            var r = new RectTransform { go = this, serial = tr.serial, par = tr.par, kids = tr.kids, lp = tr.lp, lr = tr.lr, ls = tr.ls };
            foreach (var k in r.kids) k.par = r;
            if (r.par != null) r.par.kids[r.par.kids.IndexOf(tr)] = r;
            comps[comps.IndexOf(tr)] = r;
            var i = Engine.comps.IndexOf(tr);
            if (i >= 0) Engine.comps[i] = r;
            tr.destroyed = true;
            tr = r;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Below<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Below<T>(includeInactive).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.par) if (t.go.GetComponent<T>() is T x) return x;
            return default;
        }
        IEnumerable<T> Below<T>(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            foreach (var c in comps.OfType<T>().ToArray()) yield return c;
            foreach (var k in tr.kids.ToArray()) foreach (var c in k.go.Below<T>(inactive)) yield return c;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal long serial;
        internal bool awoken, begun, live;
        internal virtual bool On => true;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool en = true;
        internal override bool On => en;
        public bool enabled { get => en; set { if (en == value) return; en = value; Engine.SyncComponent(this); } }
        public bool isActiveAndEnabled => en && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopAllCoroutines() => Engine.StopRoutines(this);
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform par;
        internal List<Transform> kids = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;
        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position { get => par is null ? lp : par.TransformPoint(lp); set => lp = par is null ? value : par.InverseTransformPoint(value); }
        public Quaternion rotation { get => par is null ? lr : par.rotation * lr; set => lr = par is null ? value : Quaternion.Inverse(par.rotation) * value; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => par is null ? ls : Vector3.Scale(par.lossyScale, ls);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Transform root => par is null ? this : par.root;
        public int childCount => kids.Count;
        public Transform GetChild(int index) => kids[index];
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p) { var v = lp + lr * Vector3.Scale(ls, p); return par is null ? v : par.TransformPoint(v); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (par != null) p = par.InverseTransformPoint(p);
            var v = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(D(v.x, ls.x), D(v.y, ls.y), D(v.z, ls.z));
        }
        static float D(float a, float b) => b == 0 ? 0 : a / b;

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Rotate(eulers.x, eulers.y, eulers.z, relativeTo);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) lr = lr * q; else rotation = q * rotation;
        }

        public Transform parent { get => par; set => SetParent(value, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, par)) return;
            Vector3 wp = position, ws = lossyScale;
            var wr = rotation;
            par?.kids.Remove(this);
            par = p;
            if (p is null) { if (Engine.objects.Remove(go)) Engine.objects.Add(go); } else p.kids.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var s = p is null ? Vector3.one : p.lossyScale;
                ls = new Vector3(D(ws.x, s.x), D(ws.y, s.y), D(ws.z, s.z));
            }
            Engine.Sync(go);
        }

        public void SetAsLastSibling() => Move(int.MaxValue);
        void Move(int i)
        {
            var l = par?.kids;
            // A root object is not reordered here, unlike Unity, which also moves root transforms
            // to the end of the scene's root order.
            if (l == null) return;
            l.Remove(this);
            l.Insert(Math.Min(i, l.Count), this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// This is localPosition's x and y with no anchors or pivot involved, unlike Unity, which
        /// measures it from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => new Vector2(lp.x, lp.y); set => lp = new Vector3(value.x, value.y, lp.z); }
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f;
        float? asp;
        public float aspect { get => asp ?? (float)Screen.width / Screen.height; set => asp = value; }
        public static Camera main => Engine.MainCamera();
        float Tan => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        /// <summary>
        /// The projection is always perspective: unlike Unity's Camera, this one has no
        /// orthographic mode.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var d = new Vector3((2 * pos.x / Screen.width - 1) * Tan * aspect, (2 * pos.y / Screen.height - 1) * Tan, 1);
            var t = transform;
            return new Ray(t.position + t.rotation * d * nearClipPlane, t.rotation * d);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((l.x / (l.z * Tan * aspect) + 1) / 2 * Screen.width, (l.y / (l.z * Tan) + 1) / 2 * Screen.height, l.z);
        }
    }

    // Triggers: every collider is a sphere at its object's world position.
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        internal static float Max(Vector3 s) => Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        internal virtual float Radius => 0.5f * Max(transform.lossyScale);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override float Radius => radius * Max(transform.lossyScale);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        /// <summary>
        /// A box is tested as the sphere that touches the middles of its largest faces. For
        /// example, size (1,2,1) at scale 1 gives radius 1, so points in the box's corners, about
        /// 1.22 from the centre, miss. Unity tests the real box.
        /// </summary>
        internal override float Radius => 0.5f * Max(Vector3.Scale(size, transform.lossyScale));
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        /// <summary>
        /// Only one required type fits here, unlike Unity, which also has constructors for two and
        /// three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { types = new[] { requiredComponent }; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float s; public WaitForSeconds(float seconds) { s = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitUntil { internal readonly Func<bool> f; public WaitUntil(Func<bool> predicate) { f = predicate; } }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool late, stopped, done;
    }

    // Anything a coroutine can wait on until isDone: LoadSceneAsync, WWW, UnityWebRequest.Send().
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; protected set; }
        internal void Finish() => isDone = true;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1 / 30f;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        /// <summary>
        /// Messages go to standard error with a kind prefix, not to Unity's console or player log.
        /// </summary>
        static void Write(string kind, object m) => System.Console.Error.WriteLine(kind + m);
    }

    public sealed class Gyroscope
    {
        public bool enabled;
        /// <summary>
        /// The attitude stays identity until the console's gyro command sets it. The enabled field
        /// changes nothing, while Unity reads the device's sensor.
        /// </summary>
        public Quaternion attitude { get; internal set; } = Quaternion.identity;
    }

    // Set by the console; presses last one frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        internal static bool mouse;
        internal static int shake;
        public static Vector3 mousePosition { get; internal set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
        /// <summary>
        /// The console sets shake to 6, and EndFrame counts it down. For those frames x flips
        /// between 4 and -4, and otherwise the value is the fixed (0,0,-1) rather than a sensor
        /// reading.
        /// </summary>
        public static Vector3 acceleration => shake > 0 ? new Vector3(shake % 2 == 0 ? 4 : -4, 4, -1) : new Vector3(0, 0, -1);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouse;
        /// <summary>
        /// held is cleared together with down, so GetKey is true only in the frame of the press,
        /// unlike Unity, where it stays true while the key is down.
        /// </summary>
        internal static void EndFrame() { down.Clear(); held.Clear(); mouse = false; if (shake > 0) shake--; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only five of Unity's key codes exist, so a console key command naming any other key
        /// fails in Enum.Parse.
        /// </summary>
        Tab = 9, Return = 13, KeypadEnter = 271, RightShift = 303, LeftShift = 304
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.Asset(path);
        public static Object Load(string path, Type systemTypeInstance)
        {
            var o = Load(path);
            if (o is null || systemTypeInstance.IsInstanceOfType(o)) return o;
            return o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance) ? g.GetComponent(systemTypeInstance) : null;
        }
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists, unlike Unity, which also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void Loaded(string name) => sceneLoaded?.Invoke(new Scene { name = name }, LoadSceneMode.Single);
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName, null);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.RequestLoad(sceneName, op);
            return op;
        }
    }
}
