// Awaiting a tween: done when it completes or is killed.
using DG.Tweening;
using UniRx.Async;

public static class TweenAwaiterExtensions
{
    public static UniTask ToAwaiter(this Tween t) => t == null ? UniTask.CompletedTask : UniTask.WaitUntil(() => !t.IsActive() || t.IsComplete());
}
