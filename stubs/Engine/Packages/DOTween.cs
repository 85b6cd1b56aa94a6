// Stand-in for DOTween (DG.Tweening): tweens and sequences run on the engine's frame loop
// (Engine.Updated, Time.deltaTime). A tween waits its delay, captures its start value, reaches its end
// value after its duration, loops (Restart / Yoyo; -1 is endless and never completes) and fires
// OnStart, OnUpdate and OnComplete; Kill stops it, Complete jumps to its end; a tween whose target
// was destroyed stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only three of DOTween's ease types exist in this stub.
    /// </summary>
    public enum Ease { Linear, OutQuad, OutBack }
    /// <summary>
    /// DOTween's Incremental loop type is not available in this stub.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, position;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, speedBased, unscaled, started, active = true;
        internal TweenCallback onStart, onUpdate, onComplete;

        protected Tween() { DOTween.tweens.Add(this); }

        internal virtual bool TargetGone => target is UnityEngine.Object o && !o;
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        /// <summary>
        /// Unlike DOTween's Kill, this stub's Kill has no argument to complete the tween first; it
        /// stops the tween without calling OnComplete.
        /// </summary>
        public void Kill()
        {
            active = false;
            DOTween.tweens.Remove(this);
        }

        /// <summary>Jumps to the end and completes; endless loops have no end, so nothing happens.</summary>
        internal void Complete()
        {
            if (active && loops >= 0) Advance(float.MaxValue / 4);
        }

        internal void Advance(float dt)
        {
            if (TargetGone) { Kill(); return; }
            position += dt;
            var done = Render(position);
            if (!active) return;
            onUpdate?.Invoke();
            if (!done) return;
            Kill();
            onComplete?.Invoke();
        }

        /// <summary>Sets the values for time <paramref name="time"/> of this tween's own timeline; true at its end.</summary>
        internal bool Render(float time)
        {
            if (time < delay)
            {
                if (started) Evaluate(0);
                return false;
            }
            if (!started)
            {
                started = true;
                Startup();
                onStart?.Invoke();
            }
            var t = time - delay;
            bool done = loops >= 0 && t >= duration * loops;
            int loop = done ? Math.Max(loops - 1, 0) : duration > 0 ? (int)(t / duration) : 0;
            var p = done || duration <= 0 ? 1 : (t - loop * duration) / duration;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
            Evaluate(Eased(ease, p));
            return done;
        }

        internal virtual void Startup() { }
        internal abstract void Evaluate(float p);

        static float Eased(Ease ease, float p)
        {
            switch (ease)
            {
                case Ease.Linear: return p;
                case Ease.OutBack: const float c1 = 1.70158f; var q = p - 1; return 1 + (c1 + 1) * q * q * q + c1 * q * q;
                default: return 1 - (1 - p) * (1 - p);
            }
        }
    }

    /// <summary>A tween of one value (up to three numbers) between its start and end.</summary>
    public class Tweener : Tween
    {
        readonly Func<Vector3> get;
        readonly Action<Vector3> set;
        readonly Vector3 end;
        Vector3 start, change;
        internal bool shortRotation, punch;
        internal int vibrato;
        internal float elasticity;

        internal Tweener(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            this.target = target; this.get = get; this.set = set; this.end = end; this.duration = duration;
        }

        internal override void Startup()
        {
            start = get();
            change = relative || punch ? end : end - start;
            if (shortRotation)
                for (var i = 0; i < 3; i++) change[i] = Mathf.Repeat(change[i] + 180, 360) - 180;
            if (speedBased) duration = duration > 0 ? change.magnitude / duration : 0;
        }

        internal override void Evaluate(float p)
        {
            if (TargetGone) return;
            if (!punch) { set(start + change * p); return; }
            var wave = Mathf.Sin(p * Mathf.PI * (1 + 2 * vibrato));
            set(start + change * ((wave < 0 ? wave * elasticity : wave) * (1 - p)));
        }
    }

    /// <summary>Tweens placed one after another on a timeline of their own.</summary>
    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> children = new List<(float, Tween)>();
        float last;

        internal Sequence() { ease = Ease.Linear; }
        internal override bool TargetGone => children.Count > 0 && children.All(c => c.tween.TargetGone);

        public Sequence Append(Tween t)
        {
            DOTween.tweens.Remove(t);
            children.Add((duration, t));
            duration += t.FullDuration;
            return this;
        }

        internal override void Evaluate(float p)
        {
            // Forward, the tweens reached are set in order; backward, those after the new time go back to
            // their start in reverse order.
            var time = p * duration;
            var forward = time >= last;
            foreach (var (at, t) in (forward ? children : Enumerable.Reverse(children)).ToList())
                if (!t.TargetGone && (forward ? time >= at : t.started && time < at + t.FullDuration))
                    t.Render(Mathf.Clamp(time - at, 0, t.FullDuration));
            last = time;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() { Engine.Updated += Update; }

        static void Update()
        {
            foreach (var t in tweens.ToList())
                if (t.active) t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        public static Sequence Sequence() => new Sequence();

        internal static Tweener To(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration) =>
            new Tweener(target, get, set, end, duration);

        internal static int Each(object target, Action<Tween> action)
        {
            var found = tweens.Where(t => t.target == target).ToList();
            foreach (var t in found) action(t);
            return found.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
        public static T SetSpeedBased<T>(this T t) where T : Tween { t.speedBased = true; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        /// <summary>
        /// Returns the tween unchanged, because tweens in this stub start on their own and cannot
        /// be paused; in DOTween, Play resumes a paused tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;
    }

    /// <summary>The shortcuts on components that the scripts call.</summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 end, float duration) =>
            DOTween.To(t, () => t.position, v => t.position = v, end, duration);
        public static Tweener DOLocalMoveX(this Transform t, float end, float duration) =>
            DOTween.To(t, () => new Vector3(t.localPosition.x, 0, 0), v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z), new Vector3(end, 0, 0), duration);
        public static Tweener DOScale(this Transform t, Vector3 end, float duration) =>
            DOTween.To(t, () => t.localScale, v => t.localScale = v, end, duration);
        public static Tweener DOScale(this Transform t, float end, float duration) => t.DOScale(new Vector3(end, end, end), duration);
        public static Tweener DOScaleX(this Transform t, float end, float duration) =>
            DOTween.To(t, () => new Vector3(t.localScale.x, 0, 0), v => t.localScale = new Vector3(v.x, t.localScale.y, t.localScale.z), new Vector3(end, 0, 0), duration);
        public static Tweener DORotate(this Transform t, Vector3 end, float duration, RotateMode mode = RotateMode.Fast)
        {
            var tween = DOTween.To(t, () => t.eulerAngles, v => t.eulerAngles = v, end, duration);
            tween.shortRotation = mode == RotateMode.Fast;
            return tween;
        }
        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var tween = DOTween.To(t, () => t.localEulerAngles, v => t.localEulerAngles = v, punch, duration);
            tween.punch = true; tween.vibrato = vibrato; tween.elasticity = Mathf.Clamp01(elasticity);
            return tween;
        }

        public static Tweener DOFade(this Image g, float end, float duration) => Fade(g, () => g.color, c => g.color = c, end, duration);
        public static Tweener DOFade(this SpriteRenderer r, float end, float duration) => Fade(r, () => r.color, c => r.color = c, end, duration);
        public static Tweener DOFade(this CanvasGroup g, float end, float duration) =>
            DOTween.To(g, () => new Vector3(g.alpha, 0, 0), v => g.alpha = v.x, new Vector3(end, 0, 0), duration);
        static Tweener Fade(object target, Func<Color> get, Action<Color> set, float end, float duration) =>
            DOTween.To(target, () => new Vector3(get().a, 0, 0), v => { var c = get(); c.a = v.x; set(c); }, new Vector3(end, 0, 0), duration);

        public static Tweener DOValue(this Slider s, float end, float duration) =>
            DOTween.To(s, () => new Vector3(s.value, 0, 0), v => s.value = v.x, new Vector3(end, 0, 0), duration);

        /// <summary>Kills the tweens of this target; returns how many.</summary>
        public static int DOKill(this Component target) => DOTween.Each(target, t => t.Kill());
        /// <summary>Sends the tweens of this target to their end; returns how many.</summary>
        public static int DOComplete(this Component target) => DOTween.Each(target, t => t.Complete());
    }
}
