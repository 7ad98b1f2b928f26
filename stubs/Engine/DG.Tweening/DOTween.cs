// Stand-in for DOTween: a tween moves its value to the end over its duration on the frame loop, then calls onComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InBack, OutBack, InOutBack }

    public class Tween
    {
        internal Action<float> setter;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool killed;
        internal UnityEngine.Object target;
        public TweenCallback onComplete;
        public bool IsActive() { return !killed; }
        internal void Finish()
        {
            setter(1f);
            killed = true;
            onComplete?.Invoke();
        }
    }
    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener Add(UnityEngine.Object target, float duration, Action<float> setter)
        {
            var t = new Tweener { target = target, duration = duration, setter = setter };
            tweens.Add(t);
            return t;
        }

        internal static void Step()
        {
            foreach (var t in tweens.ToArray())
            {
                if (t.killed || !t.target) { tweens.Remove(t); continue; }
                t.elapsed += Time.deltaTime;
                if (t.elapsed >= t.duration) { tweens.Remove(t); t.Finish(); }
                else t.setter(Eval(t.ease, t.elapsed / t.duration));
            }
        }

        static float Eval(Ease e, float x)
        {
            const float s = 1.70158f;
            switch (e)
            {
                case Ease.Linear: return x;
                case Ease.InBack: return x * x * ((s + 1) * x - s);
                case Ease.OutBack: x -= 1; return x * x * ((s + 1) * x + s) + 1;
                // Only Linear, InBack and OutBack have their own curve; every other ease falls to
                // this OutQuad curve. DOTween computes each ease, so InSine at x = 0.5 gives about
                // 0.29 there but 0.75 here.
                default: return 1 - (1 - x) * (1 - x);
            }
        }

    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localScale;
            return DOTween.Add(target, duration, k => target.localScale = from + (endValue - from) * k);
        }
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = target.localEulerAngles;
            // Angles are blended per component, so 350 to 10 degrees turns back through 340, where
            // DOTween's default mode takes the 20-degree way.
            return DOTween.Add(target, duration, k => target.localEulerAngles = from + (endValue - from) * k);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
    }
}
