// Stand-in for the Unity engine: the console a player (or a test) drives the game with, and the program's frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Engine
    {
        static volatile bool eof;

        public static void Run()
        {
            var q = new ConcurrentQueue<string>();
            new Thread(() => { string l; while ((l = System.Console.ReadLine()) != null) q.Enqueue(l); eof = true; }) { IsBackground = true }.Start();
            double hold = 0;
            var quit = false;
            while (!quit)
            {
                var t0 = clock.Elapsed.TotalSeconds;
                Step(() =>
                {
                    if (t0 < hold || !q.TryDequeue(out var line)) return;
                    var w = Words(line);
                    if (w.Length == 0) return;
                    if (w[0] == "quit") { quit = true; return; }
                    if (w[0] == "wait" && w.Length > 1) { hold = t0 + Num(w[1]); return; }
                    var o = Command(line);
                    if (o.Length > 0) { System.Console.WriteLine(o); System.Console.Out.Flush(); }
                });
                if (eof && q.IsEmpty && clock.Elapsed.TotalSeconds >= hold) break;
                Pace(t0);
            }
        }

        public static string Command(string line)
        {
            var w = Words(line);
            if (w.Length == 0 || w[0].StartsWith("#")) return "";
            RunStarts();    // as in the engine, a new scene's Start runs before any input reaches it
            string Rest(int n) { var p = line.Trim().Split(' ', n + 1, StringSplitOptions.RemoveEmptyEntries); return p.Length > n ? p[n].Trim() : ""; }
            try
            {
                switch (w[0])
                {
                    case "show": return Show();
                    case "click": return Click(w[1], Rest(2));
                    case "type": var f = Field<InputField>(w[1]); f.text = Rest(2); f.ActivateInputField(); return "";
                    case "toggle": Field<Toggle>(w[1]).isOn = w[2] == "on"; return "";
                    case "slide": Field<Slider>(w[1]).value = Num(w[2]); return "";
                    case "key":
                        var k = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
                        Input.down.Add(k); Input.held.Add(k);
                        if (w.Length > 2 && w[2] == "shift") Input.held.Add(KeyCode.LeftShift);
                        return "";
                    case "tap":
                        Input.mousePosition = w.Length == 3 && float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? new Vector3(x, Num(w[2])) : Spot(Rest(1));
                        Input.mouse = true;
                        return "";
                    case "gyro": Input.gyro.attitude = Quaternion.Euler(Num(w[1]), Num(w[2]), Num(w[3])); return "";
                    case "shake": Input.shake = 6; return "";
                    case "keyboard": TouchScreenKeyboard.ConsoleFinish(Rest(1)); return "";
                    case "wait": Wait(Num(w[1])); return "";
                    case "quit": return "";
                }
                return "error: unknown command " + w[0];
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException t) Debug.LogException(e = t.InnerException);
                return "error: " + e.Message;
            }
        }

        static string[] Words(string line) => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        static bool Script(Component c) => c.GetType().Assembly != typeof(Engine).Assembly;
        static IEnumerable<Component> Shown => Active().SelectMany(g => g.comps);
        static GameObject Named(string s) => Active().FirstOrDefault(g => g.name == s) ?? throw new Exception("no active object " + s);

        // "Type" or "Type#n": the n-th component of that class (or a subclass of it) in `show` order.
        static Component Target(string spec)
        {
            var p = spec.Split('#');
            var n = p.Length > 1 ? int.Parse(p[1]) : 1;
            var all = Shown.ToList();
            var hits = all.Where(c => c.GetType().Name == p[0]).ToList();
            if (hits.Count == 0) hits = all.Where(c => { for (var t = c.GetType(); t != null; t = t.BaseType) if (t.Name == p[0]) return true; return false; }).ToList();
            if (hits.Count < n) throw new Exception("no active " + spec);
            return hits[n - 1];
        }

        static (Component, string) Member(string spec)
        {
            var i = spec.IndexOf('.');
            if (i < 0) throw new Exception("expected Type.member, got " + spec);
            return (Target(spec.Substring(0, i)), spec.Substring(i + 1));
        }

        static string Click(string spec, string arg)
        {
            var (comp, name) = Member(spec);
            var wired = Shown.OfType<Button>().Where(b => b.onClick.Listeners.Any(d => d.Target == (object)comp && d.Method.Name == name)).ToList();
            if (wired.Count > 0)
            {
                var b = wired.FirstOrDefault(x => x.enabled && x.IsInteractable());
                if (b is null) return "error: the button for " + spec + " is disabled";
                if (Covered(b)) return "error: the button for " + spec + " is covered";
                b.onClick.Invoke();
                return "";
            }
            var ms = comp.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == name).ToArray();
            if (ms.Length == 0) return "error: no public method " + spec;
            var mi = ms.FirstOrDefault(m => m.GetParameters().Length == (arg.Length > 0 ? 1 : 0)) ?? ms[0];
            var args = mi.GetParameters().Select((p, i) => i == 0 && arg.Length > 0 ? Parse(arg, p.ParameterType)
                : p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
            mi.Invoke(comp, args);
            return "";
        }

        static object Parse(string s, Type t)
        {
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return s == "on" || s == "true" || s == "1";
            if (t == typeof(GameObject)) return Named(s);
            if (typeof(Component).IsAssignableFrom(t)) return (object)Named(s).GetComponent(t) ?? throw new Exception(s + " has no " + t.Name);
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        static T Field<T>(string spec) where T : Selectable
        {
            var (comp, name) = Member(spec);
            FieldInfo f = null;
            for (var t = comp.GetType(); f == null && t != null; t = t.BaseType) f = t.GetField(name, All);
            if (f == null) throw new Exception("no field " + spec);
            var v = f.GetValue(comp);
            var x = v as T ?? (v as Component)?.GetComponent<T>() ?? (v as GameObject)?.GetComponent<T>();
            if (x == null || !x.isActiveAndEnabled) throw new Exception(spec + " is not on screen");
            if (!x.IsInteractable()) throw new Exception(spec + " is disabled");
            if (Covered(x)) throw new Exception(spec + " is covered");
            return x;
        }

        // A raycast-blocking overlay (an active CanvasGroup that blocks raycasts and holds no control, or a full-screen Image
        // with nothing under it) drawn after c under its canvas, neither its ancestor nor inside it, takes the touches meant for c.
        static bool Covered(Component c)
        {
            var past = false;
            bool Walk(Transform t)
            {
                if (!t.go.self) return false;
                if (t == c.transform) { past = true; return false; }
                if (past && t.go.GetComponent<CanvasGroup>() is CanvasGroup g && g.enabled && g.blocksRaycasts && t.go.GetComponentInChildren<Selectable>() == null) return true;
                if (past && t.kids.Count == 0 && t is RectTransform rt && rt.sizeDelta.x >= Screen.width && rt.sizeDelta.y >= Screen.height && t.go.GetComponent<Image>() != null) return true;
                return t.kids.ToArray().Any(Walk);
            }
            return Walk(c.transform.root);
        }

        static Vector3 Spot(string name)
        {
            var t = Named(name).tr;
            if (t is RectTransform) { var p = t.position - t.root.position; return new Vector3(Screen.width / 2f + p.x, Screen.height / 2f + p.y); }
            return (Camera.main ?? throw new Exception("no camera")).WorldToScreenPoint(t.position);
        }

        static string Show()
        {
            var labels = new Dictionary<Object, string>();
            foreach (var c in Shown.Where(Script))
                for (var t = c.GetType(); t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(All))
                        if (typeof(Selectable).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object o) labels.TryAdd(o, f.Name);
            var sb = new StringBuilder();
            foreach (var g in objects.ToArray()) if (g.tr.par is null && !g.destroyed && g.self) Print(g, 0, sb, labels);
            return sb.ToString().TrimEnd();
        }

        static void Print(GameObject g, int depth, StringBuilder sb, Dictionary<Object, string> labels)
        {
            sb.Append(' ', depth * 2).Append(g.name);
            foreach (var c in g.comps)
            {
                var l = labels.TryGetValue(c, out var s) ? "[" + s + "]" : "";
                var off = c is Selectable se && !se.IsInteractable() ? " (disabled)" : "";
                switch (c)
                {
                    case Component sc when Script(sc): sb.Append(' ').Append(sc.GetType().Name); break;
                    case Text t when t.enabled: sb.Append(" Text ").Append(Quote(t.text)); break;
                    case InputField f: sb.Append(" InputField").Append(l).Append(' ').Append(Quote(f.text)).Append(off); break;
                    case Toggle t: sb.Append(" Toggle").Append(l).Append(t.isOn ? " on" : " off").Append(off); break;
                    case Slider sl: sb.Append(" Slider").Append(l).Append(' ').Append(sl.value.ToString("0.##", CultureInfo.InvariantCulture)).Append(off); break;
                    case Button b:
                        var ms = string.Join(",", b.onClick.Listeners.Where(d => d.Target is Object).Select(d => d.Method.Name));
                        sb.Append(" Button").Append(ms.Length > 0 ? "[" + ms + "]" : "").Append(off);
                        break;
                }
            }
            sb.AppendLine();
            foreach (var k in g.tr.kids.ToArray()) if (k.go.self) Print(k.go, depth + 1, sb, labels);
        }

        static string Quote(string s) => "\"" + s.Replace("\n", "\\n") + "\"";
    }
}
