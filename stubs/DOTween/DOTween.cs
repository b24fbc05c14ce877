// Stand-in for DOTween: tweens advanced once a frame on Engine.Tick by Time.deltaTime, dropped when their target is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, InOutQuad, InQuint, InBack, OutElastic }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast }
    public enum AxisConstraint { None }
    public delegate void TweenCallback();

    public class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, delay, time, overshoot = 1.70158f, period;
        internal int loops = 1, loop;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, started, killed;
        internal Action start;
        internal Action<float> apply; // eased progress; with incremental loops, loop index + progress
        internal TweenCallback onComplete;

        public Tween SetEase(Ease ease, float overshootOrAmplitude = 1.70158f, float period = 0) { this.ease = ease; overshoot = overshootOrAmplitude; this.period = period; return this; }
        public Tween SetLoops(int loops, LoopType loopType = LoopType.Restart) { this.loops = loops; this.loopType = loopType; return this; }
        public Tween SetRelative() { relative = true; return this; }
        public Tween SetDelay(float delay) { this.delay = delay; return this; }
        public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }

        internal void Step(float dt)
        {
            if (target == null) { killed = true; return; }
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            if (!started) { started = true; start(); }
            time += dt;
            if (duration > 0)
                while (time >= duration && (loops < 0 || loop < loops - 1)) { time -= duration; loop++; }
            bool done = loops >= 0 && loop >= loops - 1 && time >= duration;
            float x = done || duration <= 0 ? 1 : time / duration;
            float e = Eval(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - x : x);
            apply(loopType == LoopType.Incremental ? loop + e : e);
            if (done) { killed = true; onComplete?.Invoke(); }
        }

        float Eval(float t)
        {
            float a = overshoot, p = period;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.InBack: return t * t * ((a + 1) * t - a);
                case Ease.OutElastic:
                    if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                    if (p <= 0) p = 0.3f;
                    float s;
                    if (a < 1) { a = 1; s = p / 4; } else s = p / (2 * MathF.PI) * MathF.Asin(1 / a);
                    return a * MathF.Pow(2, -10 * t) * MathF.Sin((t - s) * 2 * MathF.PI / p) + 1;
                default: return t * (2 - t); // OutQuad, DOTween's default ease
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() { Engine.Tick += Update; }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray()) // tweens made by callbacks start next frame
                if (!t.killed)
                    try { t.Step(dt); } catch (Exception e) { t.killed = true; Debug.LogException(e); }
            tweens.RemoveAll(t => t.killed);
        }

        internal static Tween Add(Tween t) { tweens.Add(t); return t; }

        internal static int Kill(UnityEngine.Object target)
        {
            int n = 0;
            foreach (var t in tweens)
                if (!t.killed && ReferenceEquals(t.target, target)) { t.killed = true; n++; }
            return n;
        }

        internal static bool IsTweening(UnityEngine.Object target) => tweens.Exists(t => !t.killed && ReferenceEquals(t.target, target));

        // A tween from the value get() reads when it starts (after its delay) to end (or by end, when relative).
        internal static Tween To(UnityEngine.Object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, Func<Vector3, Vector3> fixChange = null)
        {
            var t = new Tween { target = target, duration = duration };
            Vector3 from = default, change = default;
            t.start = () =>
            {
                from = get();
                change = t.relative ? end : end - from;
                if (!t.relative && fixChange != null) change = fixChange(change);
            };
            t.apply = p => set(from + change * p);
            return Add(t);
        }

        internal static Tween To(UnityEngine.Object target, float duration, Func<float> get, Action<float> set, float end) =>
            To(target, duration, () => new Vector3(get(), 0, 0), v => set(v.x), new Vector3(end, 0, 0));
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform tr, Vector3 end, float duration) =>
            DOTween.To(tr, duration, () => tr.localScale, v => tr.localScale = v, end);

        public static Tween DOScale(this Transform tr, float end, float duration) => tr.DOScale(new Vector3(end, end, end), duration);

        public static Tween DOLocalMove(this Transform tr, Vector3 end, float duration, bool snapping = false) =>
            DOTween.To(tr, duration, () => tr.localPosition,
                v => tr.localPosition = snapping ? new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z)) : v, end);

        public static Tween DOLocalMoveX(this Transform tr, float end, float duration) =>
            DOTween.To(tr, duration, () => tr.localPosition.x, x => { var p = tr.localPosition; p.x = x; tr.localPosition = p; }, end);

        public static Tween DOLocalMoveY(this Transform tr, float end, float duration) =>
            DOTween.To(tr, duration, () => tr.localPosition.y, y => { var p = tr.localPosition; p.y = y; tr.localPosition = p; }, end);

        public static Tween DOAnchorPosY(this RectTransform rt, float end, float duration) =>
            DOTween.To(rt, duration, () => rt.anchoredPosition.y, y => { var p = rt.anchoredPosition; p.y = y; rt.anchoredPosition = p; }, end);

        // Euler angles are interpolated and applied as a rotation; Fast turns each axis the short way (relative: as given).
        public static Tween DOLocalRotate(this Transform tr, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.To(tr, duration, () => tr.localRotation.eulerAngles, v => tr.localRotation = Quaternion.Euler(v), end,
                c => new Vector3(Short(c.x), Short(c.y), Short(c.z)));

        static float Short(float a) { a %= 360; return a > 180 ? a - 360 : a <= -180 ? a + 360 : a; }

        /// <summary>
        /// This stub ignores axisConstraint and always turns fully toward the point; real DOTween
        /// limits the rotation to the given axis.
        /// </summary>
        public static Tween DOLookAt(this Transform tr, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            var t = new Tween { target = tr, duration = duration };
            Quaternion from = default, to = default;
            t.start = () => { from = tr.rotation; to = Quaternion.LookRotation(towards - tr.position, up ?? new Vector3(0, 1, 0)); };
            t.apply = p => tr.rotation = Quaternion.Lerp(from, to, p);
            return DOTween.Add(t);
        }

        // Swings the scale out by punch and back to where it started, vibrato times more with decay; elasticity scales the swings below it.
        public static Tween DOPunchScale(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var t = new Tween { target = tr, duration = duration };
            Vector3 from = default;
            t.start = () => from = tr.localScale;
            t.apply = p =>
            {
                float s = MathF.Sin(MathF.PI * (vibrato + 1) * Math.Clamp(p, 0, 1));
                if (s < 0) s *= elasticity;
                if (vibrato > 0) s *= 1 - Math.Clamp(p, 0, 1);
                tr.localScale = from + punch * s;
            };
            return DOTween.Add(t);
        }

        public static Tween DOFade(this Graphic g, float end, float duration) =>
            DOTween.To(g, duration, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, end);

        public static Tween DOFade(this CanvasGroup g, float end, float duration) =>
            DOTween.To(g, duration, () => g.alpha, a => g.alpha = a, end);

        /// <summary>
        /// This stub tweens only red, green and blue and keeps the current alpha, while real
        /// DOTween's DOColor also tweens alpha to the target color's value. HighlightError's fade
        /// to white therefore leaves alpha unchanged here.
        /// </summary>
        public static Tween DOColor(this Graphic g, Color end, float duration) =>
            DOTween.To(g, duration, () => new Vector3(g.color.r, g.color.g, g.color.b), v => g.color = new Color(v.x, v.y, v.z, g.color.a), new Vector3(end.r, end.g, end.b));

        public static Tween DOFillAmount(this Image img, float end, float duration) =>
            DOTween.To(img, duration, () => img.fillAmount, f => img.fillAmount = f, end);

        /// <summary>
        /// This stub has no complete parameter and only marks tweens as killed; real DOTween's
        /// DOKill can complete them first when asked.
        /// </summary>
        public static int DOKill(this Component target) => DOTween.Kill(target);

        public static bool IsTweening(this Component target) => DOTween.IsTweening(target);
    }
}
