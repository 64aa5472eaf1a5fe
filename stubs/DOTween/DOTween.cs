// Stand-in for DOTween (DG.Tweening): a small working tween engine ticked by the frame, with the shortcuts the game calls.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutQuint, OutBounce }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum ScrambleMode { None, All, Uppercase, Lowercase, Numerals, Custom }

    public abstract class Tween
    {
        internal object id, target;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal bool unscaled, started, killed, sequenced;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal int createdFrame, loop;
        internal float within, waited;

        internal float FullDuration => delay + duration * Math.Max(loops, 1);

        /// <summary>Reads the start values; DOTween does this when the tween first plays.</summary>
        internal virtual void Startup() { }

        /// <summary>Shows the tween at a point of its current loop (0 to 1, before easing).</summary>
        internal abstract void Render(float t, bool withCallbacks);

        internal void Begin()
        {
            if (started) return;
            started = true;
            Startup();
            onStart?.Invoke();
        }

        internal float Eased(float t)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            return Easing.Evaluate(ease, t);
        }

        /// <summary>Moves the tween on by dt: delay first, then its loops; true once it has completed.</summary>
        internal bool Advance(float dt)
        {
            if (!started && waited < delay)
            {
                waited += dt;
                if (waited < delay) return false;
                dt = waited - delay;
            }
            Begin();
            if (killed) return false;
            for (int guard = 0; guard < 1000; guard++)
            {
                if (duration > 0 && within + dt < duration)
                {
                    within += dt;
                    Render(within / duration, true);
                    onUpdate?.Invoke();
                    return false;
                }
                dt = Math.Max(0, dt - (duration - within));
                within = duration;
                Render(1, true);
                onUpdate?.Invoke();
                if (loops >= 0 && loop + 1 >= loops) return true;
                loop++;
                within = 0;
                if (duration <= 0) return false;
                Render(0, true);
            }
            return false;
        }

        internal void Finish(bool complete)
        {
            if (killed) return;
            if (complete)
            {
                Begin();
                loop = Math.Max(loops, 1) - 1;
                Render(1, false);
                killed = true;
                onComplete?.Invoke();
            }
            killed = true;
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        Action<float> apply;

        internal Tweener(Func<Action<float>> setup) { this.setup = setup; ease = Ease.OutQuad; }

        internal override void Startup() => apply = setup();

        internal override void Render(float t, bool withCallbacks)
        {
            if (target is UnityEngine.Object o && !o) { killed = true; return; }
            apply(Eased(t));
        }
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float time, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        float last = -1;
        int lastLoop;
        readonly HashSet<Tween> done = new HashSet<Tween>();

        internal Sequence() { ease = Ease.Linear; }

        internal void Add(float time, Tween tween, TweenCallback callback)
        {
            if (tween != null)
            {
                tween.sequenced = true;
                duration = Math.Max(duration, time + tween.FullDuration);
            }
            else duration = Math.Max(duration, time);
            items.Add((time, tween, callback));
        }

        /// <summary>Callbacks fire when the timeline passes them; children play on the sequence's own time.</summary>
        internal override void Render(float t, bool withCallbacks)
        {
            if (loop != lastLoop) { lastLoop = loop; last = -1; done.Clear(); }
            float now = Easing.Evaluate(ease, t) * duration;
            foreach (var (time, tween, callback) in items.ToArray())
            {
                if (killed) return;
                if (callback != null)
                {
                    if (withCallbacks && time > last && time <= now + 1e-6f) callback();
                    continue;
                }
                if (now < time || tween.killed || done.Contains(tween)) continue;
                float local = now - time - tween.delay;
                if (local < 0) continue;
                tween.Begin();
                float d = tween.duration;
                int count = Math.Max(tween.loops, 1);
                bool end = d <= 0 || local >= d * count;
                tween.loop = end ? count - 1 : (int)(local / d);
                tween.Render(end ? 1 : (local - tween.loop * d) / d, withCallbacks);
                if (end)
                {
                    done.Add(tween);
                    tween.onComplete?.Invoke();
                }
            }
            last = now;
        }
    }

    static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            const float pi = (float)Math.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * pi / 2);
                case Ease.OutSine: return (float)Math.Sin(t * pi / 2);
                case Ease.InOutSine: return -((float)Math.Cos(pi * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
                case Ease.OutQuint: return 1 - (float)Math.Pow(1 - t, 5);
                case Ease.OutBounce:
                    const float n = 7.5625f, d = 2.75f;
                    if (t < 1 / d) return n * t * t;
                    if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
                    if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
                    t -= 2.625f / d;
                    return n * t * t + 0.984375f;
                default: return t * (2 - t);
            }
        }
    }

    /// <summary>The hidden object whose Update ticks every tween once a frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update() => DOTween.Tick();
    }

    public static class DOTween
    {
        public static float timeScale = 1f;
        public static bool defaultTimeScaleIndependent;
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        internal static T Register<T>(T t) where T : Tween
        {
            if (!runner) runner = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
            t.unscaled = defaultTimeScaleIndependent;
            t.createdFrame = Time.frameCount;
            tweens.Add(t);
            return t;
        }

        /// <summary>A tween starts on the frame after it is made; a zero-length one shows its end value at once.</summary>
        internal static Tweener Create(object target, float duration, Func<Action<float>> setup)
        {
            var t = Register(new Tweener(setup) { target = target, duration = duration });
            if (duration <= 0)
            {
                t.started = true;
                t.Startup();
                t.Render(1, false);
            }
            return t;
        }

        internal static void Tick()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || t.sequenced || t.createdFrame == Time.frameCount) continue;
                float dt = (t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime) * timeScale;
                if (t.Advance(dt) && !t.killed)
                {
                    t.killed = true;
                    t.onComplete?.Invoke();
                }
            }
            tweens.RemoveAll(t => t.killed || t.sequenced);
        }

        public static Sequence Sequence() => Register(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Create(null, duration, () => { float from = getter(); return t => setter(from + (endValue - from) * t); });

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Create(null, duration, () => t => setter(startValue + (endValue - startValue) * t));

        static bool Matches(Tween t, object targetOrId) => !t.killed && !t.sequenced && (Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId));

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (Matches(t, targetOrId)) { t.Finish(complete); n++; }
            return n;
        }

        public static bool IsTweening(object targetOrId) => tweens.Exists(t => Matches(t, targetOrId));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.Add(s.duration, t, null); return s; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) { s.Add(atPosition, t, null); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.Add(s.duration, null, callback); return s; }
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { s.Add(atPosition, null, callback); return s; }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Play does nothing in this stub, because no tween here can be paused and every tween
        /// starts by itself. In DOTween, Play starts or resumes a paused tween.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;
    }

    /// <summary>The shortcut methods the game calls on engine objects.</summary>
    public static class ShortcutExtensions
    {
        static Tweener V3(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end) =>
            DOTween.Create(target, duration, () => { Vector3 from = get(); return t => set(from + (end - from) * t); });

        static Tweener F(object target, float duration, Func<float> get, Action<float> set, float end) =>
            DOTween.Create(target, duration, () => { float from = get(); return t => set(from + (end - from) * t); });

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration) =>
            V3(tr, duration, () => tr.localScale, v => tr.localScale = v, endValue);
        public static Tweener DOScale(this Transform tr, float endValue, float duration) => tr.DOScale(Vector3.one * endValue, duration);
        public static Tweener DOScaleY(this Transform tr, float endValue, float duration) =>
            F(tr, duration, () => tr.localScale.y, y => tr.localScale = new Vector3(tr.localScale.x, y, tr.localScale.z), endValue);
        public static Tweener DOMove(this Transform tr, Vector3 endValue, float duration) =>
            V3(tr, duration, () => tr.position, v => tr.position = v, endValue);
        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration) =>
            V3(tr, duration, () => tr.localPosition, v => tr.localPosition = v, endValue);
        public static Tweener DOMove(this Rigidbody rb, Vector3 endValue, float duration) =>
            V3(rb, duration, () => rb.position, rb.MovePosition, endValue);

        public static Tweener DORotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(tr, duration, () => tr.rotation, q => tr.rotation = q, endValue, mode);
        public static Tweener DOLocalRotate(this Transform tr, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(tr, duration, () => tr.localRotation, q => tr.localRotation = q, endValue, mode);
        public static Tweener DORotate(this Rigidbody rb, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(rb, duration, () => rb.rotation, rb.MoveRotation, endValue, mode);

        static Tweener Rotate(object target, float duration, Func<Quaternion> get, Action<Quaternion> set, Vector3 end, RotateMode mode) =>
            DOTween.Create(target, duration, () =>
            {
                Quaternion from = get();
                if (mode == RotateMode.LocalAxisAdd) return t => set(from * Quaternion.Euler(end * t));
                if (mode == RotateMode.WorldAxisAdd) return t => set(Quaternion.Euler(end * t) * from);
                if (mode == RotateMode.FastBeyond360)
                {
                    Vector3 e = from.eulerAngles;
                    return t => set(Quaternion.Euler(e + (end - e) * t));
                }
                Quaternion to = Quaternion.Euler(end);
                return t => set(Quaternion.Slerp(from, to, t));
            });

        public static Tweener DOPivotX(this RectTransform rt, float endValue, float duration) =>
            F(rt, duration, () => rt.pivot.x, x => rt.pivot = new Vector2(x, rt.pivot.y), endValue);
        public static Tweener DOPivotY(this RectTransform rt, float endValue, float duration) =>
            F(rt, duration, () => rt.pivot.y, y => rt.pivot = new Vector2(rt.pivot.x, y), endValue);
        public static Tweener DOAnchorPosX(this RectTransform rt, float endValue, float duration) =>
            F(rt, duration, () => rt.anchoredPosition.x, x => rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y), endValue);

        public static Tweener DOFade(this Image image, float endValue, float duration) =>
            F(image, duration, () => image.color.a, a => image.color = new Color(image.color.r, image.color.g, image.color.b, a), endValue);
        public static Tweener DOFade(this CanvasGroup group, float endValue, float duration) =>
            F(group, duration, () => group.alpha, a => group.alpha = a, endValue);
        public static Tweener DOColor(this Image image, Color endValue, float duration) =>
            DOTween.Create(image, duration, () => { Color from = image.color; return t => image.color = Color.Lerp(from, endValue, t); });
        public static Tweener DOFillAmount(this Image image, float endValue, float duration) =>
            F(image, duration, () => image.fillAmount, f => image.fillAmount = f, endValue);
        public static Tweener DOValue(this Slider slider, float endValue, float duration) =>
            F(slider, duration, () => slider.value, v => slider.value = v, endValue);
        public static Tweener DOFloat(this Material material, float endValue, string property, float duration) =>
            F(material, duration, () => material.GetFloat(property), v => material.SetFloat(property, v), endValue);

        /// <summary>Writes the end text in from the left; with scrambling the rest shows random characters.</summary>
        public static Tweener DOText(this Text text, string endValue, float duration, bool richTextEnabled = true,
            ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null) =>
            DOTween.Create(text, duration, () =>
            {
                string from = text.text;
                // In this stub, every scramble mode except Numerals draws from upper and lower
                // case letters, and scrambleChars is never read. In DOTween, Uppercase uses only
                // capitals, Lowercase only small letters, and Custom uses the given characters.
                string pool = scrambleMode == ScrambleMode.Numerals ? "0123456789" : "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
                return t =>
                {
                    // richTextEnabled is ignored in this stub, so rich-text tags are written in
                    // one character at a time like plain text. DOTween, with that flag set, keeps
                    // the tags whole while the text animates.
                    int shown = (int)Math.Round(endValue.Length * t);
                    if (shown >= endValue.Length) { text.text = endValue; return; }
                    var sb = new StringBuilder(endValue.Substring(0, shown));
                    for (int i = shown; i < endValue.Length; i++)
                        sb.Append(scrambleMode != ScrambleMode.None ? pool[UnityEngine.Random.Range(0, pool.Length)] : i < from.Length ? from[i] : ' ');
                    text.text = sb.ToString();
                };
            });

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Empty in this stub; DOTween's FloatOptions carries the snapping setting.
    /// </summary>
    public struct FloatOptions { }
}
