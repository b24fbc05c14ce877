// Stand-in for the Unity engine: the host that registers scenes and resources and runs frames, lifecycle, cloning, coroutines and triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<Object>> makers = new Dictionary<string, Func<Object>>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> comps = new List<Component>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<(MonoBehaviour b, string m, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static List<Component> toStart = new List<Component>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        internal static int loading, making, cloning;
        static long serials;
        static bool late;
        static string nextScene;
        static AsyncOperation nextOp;
        internal static string sceneName = "";
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last = -1;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static event Action Tick;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void RegisterResource(string path, Func<Object> make) => makers[path] = make;

        internal static Object Asset(string path)
        {
            if (assets.TryGetValue(path, out var o)) return o;
            if (!makers.TryGetValue(path, out var make)) return null;
            making++;
            try { o = make(); } finally { making--; }
            return assets[path] = o;
        }

        public static void Frame() => Step(null);

        public static void Wait(float seconds)
        {
            var end = clock.Elapsed.TotalSeconds + seconds;
            do { var t0 = clock.Elapsed.TotalSeconds; Frame(); Pace(t0); } while (clock.Elapsed.TotalSeconds < end);
        }

        static void Pace(double t0)
        {
            var ms = (int)((t0 + 1 / 30.0 - clock.Elapsed.TotalSeconds) * 1000);
            if (ms > 0) Thread.Sleep(ms);
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.tr.par is null) DestroyNow(g);
            Purge();
            toDestroy.Clear(); toStart.Clear(); routines.Clear(); invokes.Clear(); touching.Clear();
            nextScene = null; nextOp = null; sceneName = "";
            Input.EndFrame(); Input.shake = 0; Input.mousePosition = Vector3.zero;
            Input.gyro.enabled = false; Input.gyro.attitude = Quaternion.identity;
        }

        static void Step(Action first)
        {
            var now = clock.Elapsed.TotalSeconds;
            // Unity caps deltaTime by Time.maximumDeltaTime, a third of a second by default; this
            // stub caps it at 0.1 s and uses 1/30 s on the first frame.
            var dt = last < 0 ? 1 / 30.0 : Math.Min(now - last, 0.1);
            last = now;
            Time.deltaTime = (float)dt;
            Time.time += (float)dt;
            Time.frameCount++;
            Guard(first);
            RunStarts();
            foreach (var c in comps.ToArray()) if (c.live && c.begun) Call(c, UPDATE);
            RunRoutines();
            var due = invokes.FindAll(i => Time.time >= i.at);
            invokes.RemoveAll(i => Time.time >= i.at);
            foreach (var (b, m, _) in due)
                if (!b.destroyed) Guard(() => Find(b.GetType(), m, Type.EmptyTypes)?.Invoke(b, null));
            Guard(Tick);
            // Triggers are checked here, after Update, Invoke and Tick; Unity runs its physics
            // step and trigger messages before Update.
            Triggers();
            foreach (var c in comps.ToArray()) if (c.live && c.begun) Call(c, LATEUPDATE);
            late = true;
            RunRoutines();
            late = false;
            routines.RemoveAll(r => r.done || r.stopped);
            Flush();
            if (nextScene != null) Load();
            Input.EndFrame();
        }

        static void Guard(Action a)
        {
            try { a?.Invoke(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- scenes

        internal static void RequestLoad(string name, AsyncOperation op)
        {
            if (!scenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered"); return; }
            nextScene = name; nextOp = op;
        }

        static void Load()
        {
            var name = nextScene;
            var op = nextOp;
            nextScene = null; nextOp = null;
            Flush();
            foreach (var g in objects.ToArray()) if (g.tr.par is null && !g.ddol) DestroyNow(g);
            Purge();
            sceneName = name;
            loading++;
            try { scenes[name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { loading--; }
            Wake();
            op?.Finish();
            Guard(() => SceneManager.Loaded(name));
        }

        // Gives the objects built while loading their Awake + OnEnable, in creation order.
        static void Wake()
        {
            if (loading > 0) return;
            var held = new HashSet<GameObject>(objects.Where(g => g.hold));
            foreach (var g in held) g.hold = false;
            foreach (var c in comps.ToArray()) if (held.Contains(c.go)) SyncComponent(c);
        }

        // ---- objects and lifecycle

        const int AWAKE = 0, ONENABLE = 1, ONDISABLE = 2, START = 3, UPDATE = 4, LATEUPDATE = 5, ONDESTROY = 6, TRIGGER = 7;
        /// <summary>
        /// Only these messages are sent; Unity also calls FixedUpdate, OnTriggerStay,
        /// OnTriggerExit, the collision messages and others, which this stub never calls.
        /// </summary>
        static readonly string[] names = { "Awake", "OnEnable", "OnDisable", "Start", "Update", "LateUpdate", "OnDestroy", "OnTriggerEnter" };
        static readonly Dictionary<Type, MethodInfo[]> methods = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo Find(Type t, string name, Type[] args)
        {
            for (; t != null; t = t.BaseType)
            {
                var m = t.GetMethod(name, All, null, args, null);
                if (m != null) return m;
            }
            return null;
        }

        static MethodInfo[] Methods(Type t)
        {
            if (methods.TryGetValue(t, out var m)) return m;
            m = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++) m[i] = Find(t, names[i], i == TRIGGER ? new[] { typeof(Collider) } : Type.EmptyTypes);
            return methods[t] = m;
        }

        static object Call(Component c, int i, object arg = null)
        {
            var m = Methods(c.GetType())[i];
            if (m == null) return null;
            try { return m.Invoke(c, i == TRIGGER ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal static void Born(GameObject g)
        {
            g.asset = making > 0;
            g.hold = loading > 0 || cloning > 0;
            if (!g.asset) objects.Add(g);
        }

        internal static void Attach(GameObject g, Component c)
        {
            c.go = g;
            c.serial = ++serials;
            g.comps.Add(c);
            if (!g.asset) comps.Add(c);
        }

        internal static void Sync(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) SyncComponent(c);
            foreach (var k in g.tr.kids.ToArray()) Sync(k.go);
        }

        // Brings a component's Awake / OnEnable / OnDisable up to date with its object's state.
        internal static void SyncComponent(Component c)
        {
            var g = c.go;
            if (g.hold || g.asset || c.destroyed) return;
            if (!c.awoken && g.activeInHierarchy)
            {
                c.awoken = true;
                var m = Methods(c.GetType());
                if (m[START] != null || m[UPDATE] != null || m[LATEUPDATE] != null) toStart.Add(c); else c.begun = true;
                Call(c, AWAKE);
            }
            var want = c.awoken && !c.destroyed && g.activeInHierarchy && c.On;
            if (want == c.live) return;
            c.live = want;
            if (!want && c is MonoBehaviour mb && !g.activeInHierarchy) StopRoutines(mb);
            Call(c, want ? ONENABLE : ONDISABLE);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10 && toStart.Count > 0; pass++)
            {
                var batch = toStart;
                toStart = new List<Component>();
                var ran = false;
                foreach (var c in batch)
                {
                    if (c.destroyed) continue;
                    if (!c.live) { toStart.Add(c); continue; }
                    c.begun = ran = true;
                    if (Call(c, START) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
                if (!ran) break;
            }
        }

        internal static IEnumerable<GameObject> Active()
        {
            foreach (var g in objects.ToArray())
                if (g.tr.par is null && !g.destroyed) foreach (var x in Walk(g)) yield return x;
        }

        static IEnumerable<GameObject> Walk(GameObject g)
        {
            if (!g.self) yield break;
            yield return g;
            foreach (var k in g.tr.kids.ToArray()) foreach (var x in Walk(k.go)) yield return x;
        }

        internal static Camera MainCamera()
        {
            Camera first = null;
            foreach (var c in comps)
                if (c is Camera cam && !cam.destroyed && cam.en && cam.go.activeInHierarchy)
                {
                    // Unity returns null when no enabled camera is tagged MainCamera; this stub
                    // falls back to the first enabled, active camera.
                    if (cam.go.tag == "MainCamera") return cam;
                    first ??= cam;
                }
            return first;
        }

        // ---- destroy

        static void Flush()
        {
            while (toDestroy.Count > 0)
            {
                var a = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in a) DestroyNow(o);
            }
            Purge();
        }

        static void Purge() { comps.RemoveAll(c => c.destroyed); objects.RemoveAll(g => g.destroyed); }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject g)
            {
                Disable(g);
                Finish(g);
                g.tr.par?.kids.Remove(g.tr);
            }
            else if (o is Component c && !(c is Transform))
            {
                Disable(c);
                if (c.awoken) Call(c, ONDESTROY);
                c.destroyed = true;
                c.go.comps.Remove(c);
            }
            else o.destroyed = true;
        }

        static void Disable(Component c)
        {
            if (c is MonoBehaviour mb) StopRoutines(mb);
            if (!c.live) return;
            c.live = false;
            Call(c, ONDISABLE);
        }

        static void Disable(GameObject g)
        {
            foreach (var c in g.comps.ToArray()) Disable(c);
            foreach (var k in g.tr.kids.ToArray()) Disable(k.go);
        }

        static void Finish(GameObject g)
        {
            foreach (var c in g.comps.ToArray())
            {
                if (c.awoken) Call(c, ONDESTROY);
                c.destroyed = true;
            }
            foreach (var k in g.tr.kids.ToArray()) Finish(k.go);
            g.destroyed = true;
        }

        // ---- coroutines

        internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e)
        {
            if (e == null) return null;
            if (!mb.go.activeInHierarchy || mb.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb };
            co.stack.Push(e);
            routines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopRoutines(MonoBehaviour mb)
        {
            foreach (var r in routines) if (r.owner == mb) r.stopped = true;
        }

        static void Advance(Coroutine co)
        {
            while (!co.stopped)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; return; }
                    continue;
                }
                var cur = top.Current;
                if (cur is IEnumerator inner && !(cur is AsyncOperation)) { co.stack.Push(inner); continue; }
                co.wait = cur;
                co.frame = Time.frameCount;
                co.late = late;
                if (cur is WaitForSeconds w) co.until = Time.time + w.s;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.wait is WaitForEndOfFrame) return late && !(co.late && co.frame == Time.frameCount);
            if (late || co.frame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case WaitForSeconds _: return Time.time >= co.until;
                case WaitUntil u: return u.f();
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done || c.stopped;
                default: return true;
            }
        }

        static void RunRoutines()
        {
            foreach (var co in routines.ToArray())
            {
                if (co.done || co.stopped) continue;
                bool ready;
                try { ready = Ready(co); }
                catch (Exception e) { Debug.LogException(e); co.done = true; continue; }
                if (ready) Advance(co);
            }
        }

        // ---- triggers

        static void Triggers()
        {
            // Overlap is tested as spheres from each collider's Radius and needs no Rigidbody, and
            // only OnTriggerEnter is sent; Unity uses the real collider shapes, needs a Rigidbody
            // on one side and also sends OnTriggerStay and OnTriggerExit.
            var cs = comps.OfType<Collider>().Where(c => c.enabled && !c.destroyed && c.go.activeInHierarchy).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var hits = new List<(Collider a, Collider b)>();
            for (int i = 0; i < cs.Length; i++)
                for (int j = i + 1; j < cs.Length; j++)
                {
                    Collider a = cs[i], b = cs[j];
                    if (!(a.isTrigger || b.isTrigger) || a.go == b.go) continue;
                    var r = a.Radius + b.Radius;
                    if ((a.transform.position - b.transform.position).sqrMagnitude > r * r) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) hits.Add((a, b));
                }
            touching = now;
            foreach (var (a, b) in hits) { Send(a.go, b); Send(b.go, a); }
        }

        static void Send(GameObject g, Collider other)
        {
            foreach (var c in g.comps.ToArray()) if (!c.destroyed && c.awoken) Call(c, TRIGGER, other);
        }

        // ---- Instantiate: clones a hierarchy, remapping references that point inside it.

        internal static Object Clone(Object o, Transform parent, bool world, Vector3? pos, Quaternion? rot)
        {
            if (o is null || o.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = o as GameObject ?? (o as Component)?.go;
            if (src is null) { var x = o.Copy(); x.name = o.name + "(Clone)"; return x; }
            var map = new Dictionary<Object, Object>();
            GameObject root;
            cloning++;
            try
            {
                root = CloneGo(src, map);
                foreach (var kv in map.ToArray())
                    if (kv.Key is Component s && !(s is Transform)) CopyFields(s, kv.Value, map);
            }
            finally { cloning--; }
            root.name = src.name + "(Clone)";
            var t = root.tr;
            if (parent is null || world) { t.lp = src.tr.position; t.lr = src.tr.rotation; }
            if (!(parent is null)) t.SetParent(parent, world);
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            if (loading == 0)
            {
                foreach (var g in map.Values.OfType<GameObject>()) g.hold = false;
                Sync(root);
            }
            return o is GameObject ? root : map[o];
        }

        static GameObject CloneGo(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, self = src.self };
            map[src] = g;
            if (src.tr is RectTransform r) { g.AddComponent<RectTransform>(); ((RectTransform)g.tr).sizeDelta = r.sizeDelta; }
            g.tr.lp = src.tr.lp; g.tr.lr = src.tr.lr; g.tr.ls = src.tr.ls;
            map[src.tr] = g.tr;
            foreach (var c in src.comps)
                if (!(c is Transform))
                {
                    var d = g.AddComponent(c.GetType());
                    if (c is Behaviour b) ((Behaviour)d).en = b.en;
                    map[c] = d;
                }
            foreach (var k in src.tr.kids) CloneGo(k.go, map).tr.SetParent(g.tr, false);
            return g;
        }

        // Scripts copy their public and [SerializeField] fields; engine components copy all their state.
        static void CopyFields(object s, object d, Dictionary<Object, Object> map)
        {
            for (var t = s.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                var eng = t.Assembly == typeof(Engine).Assembly;
                foreach (var f in t.GetFields(All))
                    if (eng || Kept(f)) f.SetValue(d, Remap(f.GetValue(s), map, eng, 0));
            }
        }

        /// <summary>
        /// Unlike Unity, which skips readonly fields, a public or [SerializeField] readonly field
        /// passes here and is copied to the clone.
        /// </summary>
        static bool Kept(FieldInfo f) => !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serial(f.FieldType);

        /// <summary>
        /// Any struct passes here, so a custom struct field without [Serializable] is copied to the
        /// clone, where Unity does not copy it.
        /// </summary>
        static bool Serial(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEvent(t)
            || (t.IsArray && Serial(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serial(t.GetGenericArguments()[0]))
            || (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t));

        static bool IsEvent(Type t) => typeof(UnityEventBase).IsAssignableFrom(t);

        static object Remap(object v, Dictionary<Object, Object> map, bool eng, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var r) ? r : o;
                case Delegate d: return Rebind(d, map);
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (v is UnityEventBase ev)
            {
                var n = (UnityEventBase)Activator.CreateInstance(t, true);
                n.SetListeners(ev.Listeners.Select(d => Rebind(d, map)).ToArray());
                return n;
            }
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map, eng, depth), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) n.Add(Remap(x, map, eng, depth));
                return n;
            }
            // Nested serializable objects are copied to a depth of 8 here; Unity's serialization
            // depth limit is 10.
            if (depth < 8 && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly)
            {
                var n = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                for (var b = t; b != null && b != typeof(object); b = b.BaseType)
                    foreach (var f in b.GetFields(All)) if (Kept(f)) f.SetValue(n, Remap(f.GetValue(v), map, eng, depth + 1));
                return n;
            }
            if (eng && t.Namespace == "System.Collections.Generic")
                try { return Activator.CreateInstance(t, v); } catch (Exception) { }
            return v;
        }

        static Delegate Rebind(Delegate d, Dictionary<Object, Object> map)
        {
            Delegate res = null;
            foreach (var x in d.GetInvocationList())
                res = Delegate.Combine(res, x.Target is Object o && map.TryGetValue(o, out var n) ? Delegate.CreateDelegate(x.GetType(), n, x.Method) : x);
            return res;
        }
    }
}
