// Task helpers on the frame loop: a done task, a normalized 0..1 tween over time, waiting for all.
using System;

namespace UniRx.Async
{
    public static class Task
    {
        public static UniTask Done => UniTask.CompletedTask;

        public static UniTask ForNrm(float time, Action<float> proc) => ForNrm(time, proc, PlayerLoopTiming.Update);

        // proc(0) at once, then once a frame with the elapsed fraction, last proc(1).
        public static async UniTask ForNrm(float time, Action<float> proc, PlayerLoopTiming timing)
        {
            for (float t = 0f; t < time; t += KuuTime.Dt)
            {
                proc(t / time);
                await UniTask.Yield(timing);
            }
            proc(1f);
        }

        public static UniTask WaitAll(params UniTask[] tasks) => UniTask.WhenAll(tasks);
    }
}
