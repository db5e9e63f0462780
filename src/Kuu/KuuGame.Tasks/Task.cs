// Second name for the task helpers.
using UniRx.Async;

namespace KuuGame.Tasks
{
    public static class Task
    {
        public static UniTask WaitAll(params UniTask[] tasks) => UniRx.Async.Task.WaitAll(tasks);
    }
}
