// Replacement for DOTween's update loop: moves every running tween by the frame's time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenRunner
    {
        static List<Tween> sTweens = new List<Tween>();

        internal static void Add(Tween t) => sTweens.Add(t);

        // Called by EngineHost once per frame with Time.deltaTime. Tweens made during the step start next frame.
        internal static void Step(float dt)
        {
            foreach (var t in sTweens.ToArray()) {
                if (!t.mActive) continue;
                try { t.Advance(dt); }
                catch (Exception e) { Debug.LogException(e); t.mActive = false; }
            }
            sTweens.RemoveAll(t => !t.mActive);
        }

        // Kills every tween (no completion).
        internal static void Reset()
        {
            foreach (var t in sTweens) t.mActive = false;
            sTweens = new List<Tween>();
        }

        // A tween of one float read from get() at start and written through set(); target dead = killed.
        internal static Tweener Float(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration, bool snapping = false)
        {
            float from = 0f;
            return new Tweener(duration, p => {
                float v = from + (end - from) * p;
                set(snapping ? MathF.Round(v) : v);
            }, () => from = get(), target);
        }

        internal static Tweener ColorTo(UnityEngine.Object target, Func<Color> get, Action<Color> set, Color end, float duration)
        {
            var from = default(Color);
            return new Tweener(duration, p => set(UnityEngine.Color.Lerp(from, end, p)), () => from = get(), target);
        }
    }
}
