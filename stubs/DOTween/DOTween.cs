// Stand-in for DOTween (DG.Tweening): float/position/color tweens with eases, loops, pause and kill,
// stepped by TweenRunner each frame; a finished tween calls OnComplete and is killed (auto-kill).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum Ease { Linear, InOutSine, InOutQuad, InBounce }
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal readonly Action<float> mApply;   // writes the eased progress 0..1
        readonly Action mStartup;                 // reads the start values
        readonly UnityEngine.Object mTarget;
        readonly bool mHasTarget;
        internal float mDuration, mPos, mDelay, mDelayLeft;
        internal int mLoops = 1, mLoopsDone;
        internal LoopType mLoopType;
        internal Ease? mEase;                     // null: DOTween's default OutQuad
        internal bool mActive = true, mPaused, mStarted, mComplete;
        internal TweenCallback mOnComplete;
        const float cEpsilon = 1e-4f;

        internal Tween(float duration, Action<float> apply, Action startup, UnityEngine.Object target)
        {
            mDuration = duration;
            mApply = apply;
            mStartup = startup;
            mTarget = target;
            mHasTarget = target is object;
            TweenRunner.Add(this);
        }

        void Startup()
        {
            if (mStarted) return;
            mStarted = true;
            mStartup?.Invoke();
        }

        internal void Advance(float dt)
        {
            if (!mActive || mPaused || mComplete) return;
            if (!mStarted) {
                mDelayLeft -= dt;
                if (mDelayLeft > 0f) return;
                dt = -mDelayLeft;
                mDelayLeft = 0f;
                Startup();
            }
            mPos += dt;
            while (mPos >= mDuration - cEpsilon) {   // sums of deltaTime fall a little short
                if (mLoops >= 0 && mLoopsDone + 1 >= Math.Max(mLoops, 1)) { Complete(); return; }
                mLoopsDone++;
                if (mDuration <= cEpsilon) { mPos = 0f; break; }
                mPos -= mDuration;
            }
            Apply();
        }

        void Apply()
        {
            if (mHasTarget && mTarget == null) { mActive = false; return; }
            float t = mDuration > 0f ? Math.Clamp(mPos / mDuration, 0f, 1f) : 1f;
            if (mLoopType == LoopType.Yoyo && (mLoopsDone & 1) == 1) t = 1f - t;
            mApply(Eval(mEase, t));
        }

        // To the end (no effect with infinite loops), OnComplete, then killed.
        internal void Complete()
        {
            if (!mActive || mComplete || mLoops < 0) return;
            Startup();
            mLoopsDone = Math.Max(mLoops, 1) - 1;
            mPos = mDuration;
            Apply();
            if (!mActive) return;
            mComplete = true;
            try { mOnComplete?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            mActive = false;
        }

        internal void GoToStart(bool includeDelay)
        {
            if (!mActive) return;
            mPaused = true;
            mComplete = false;
            mPos = 0f;
            mLoopsDone = 0;
            if (includeDelay) mDelayLeft = mDelay;
            if (mDelayLeft <= 0f) { Startup(); Apply(); }
        }

        static float Eval(Ease? ease, float t)
        {
            switch (ease) {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                default: return 1f - (1f - t) * (1f - t);   // OutQuad
            }
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(float duration, Action<float> apply, Action startup, UnityEngine.Object target)
            : base(duration, apply, startup, target) { }
    }

    public static class DOTween
    {
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
            => new Tweener(duration, p => setter(startValue + (endValue - startValue) * p), null, null);
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t) => t.mActive;
        public static bool IsPlaying(this Tween t) => t.mActive && !t.mPaused && !t.mComplete;
        public static bool IsComplete(this Tween t) => t.mComplete;
        public static void Pause(this Tween t) { if (t.mActive) t.mPaused = true; }
        public static void Play(this Tween t) { if (t.mActive) t.mPaused = false; }
        public static void Rewind(this Tween t, bool includeDelay = true) => t.GoToStart(includeDelay);

        public static void Kill(this Tween t, bool complete = false)
        {
            if (complete) t.Complete();
            t.mActive = false;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.mEase = ease; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.mLoops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.mLoops = loops;
            t.mLoopType = loopType;
            return t;
        }
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.mDelay = t.mDelayLeft = delay;
            return t;
        }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.mOnComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenRunner.Float(target, () => target.position.x, v => { var p = target.position; p.x = v; target.position = p; }, endValue, duration, snapping);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenRunner.Float(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration, snapping);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => TweenRunner.Float(target, () => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, snapping);
    }
}
