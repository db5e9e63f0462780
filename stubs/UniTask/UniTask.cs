// Stand-in for UniTask (UniRx.Async): awaitable tasks that wait on the frame loop (UniTaskLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using UniRx.Async.CompilerServices;
using UnityEngine;

namespace UniRx.Async
{
    public enum PlayerLoopTiming { Update }

    // State of a pending task: completed once, then its continuations run at once (as in UniTask).
    internal class Promise
    {
        internal const int cPending = 0, cDone = 1, cFaulted = 2, cCanceled = 3;
        internal int mState;
        ExceptionDispatchInfo mError;
        List<Action> mConts;

        internal bool IsDone => mState != cPending;

        internal bool Set(int state, Exception e = null)
        {
            if (mState != cPending) return false;
            mState = state;
            if (e != null) mError = ExceptionDispatchInfo.Capture(e);
            var conts = mConts;
            mConts = null;
            if (conts != null) {
                foreach (var c in conts) {
                    try { c(); } catch (Exception ex) { Debug.LogException(ex); }
                }
            }
            return true;
        }

        internal bool Fail(Exception e) => Set(e is OperationCanceledException ? cCanceled : cFaulted, e);

        internal void OnCompleted(Action c)
        {
            if (mState != cPending) c();
            else (mConts ??= new List<Action>()).Add(c);
        }

        internal void Check()
        {
            if (mState == cDone) return;
            mError?.Throw();
            if (mState == cCanceled) throw new OperationCanceledException();
            throw new InvalidOperationException("UniTask is not completed yet.");
        }
    }

    internal sealed class Promise<T> : Promise
    {
        internal T mResult;
        internal bool SetResult(T r)
        {
            if (IsDone) return false;
            mResult = r;
            return Set(cDone);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        readonly Promise mSource;   // null: completed
        internal UniTask(Promise source) { mSource = source; }

        public static UniTask CompletedTask => default;
        public bool IsCompleted => mSource == null || mSource.IsDone;
        public Awaiter GetAwaiter() => new Awaiter(mSource);

        // Continues in the next frame.
        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update)
            => UniTaskLoop.Poll(() => true, true);

        // Checked once per frame from this frame's loop on.
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => UniTaskLoop.Poll(predicate, false, cancellationToken);

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => UniTaskLoop.Poll(() => !predicate(), false, cancellationToken);

        // Counts Time.deltaTime (unscaledDeltaTime is not kept apart here) from the next frame on.
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            float left = millisecondsDelay / 1000f;
            return UniTaskLoop.Poll(() => (left -= Time.deltaTime) <= 1e-4f, true, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int left = delayFrameCount;
            return UniTaskLoop.Poll(() => --left <= 0, true, cancellationToken);
        }

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => WhenAll(tasks.ToArray());

        // Completes when all have; the first failure faults it.
        public static UniTask WhenAll(params UniTask[] tasks)
        {
            var p = new Promise();
            int left = tasks.Length + 1;
            void One(Awaiter a)
            {
                try { a.GetResult(); } catch (Exception e) { p.Fail(e); }
                if (--left == 0) p.Set(Promise.cDone);
            }
            foreach (var t in tasks) {
                var a = t.GetAwaiter();
                if (a.IsCompleted) One(a); else a.OnCompleted(() => One(a));
            }
            One(default);
            return p.mState == Promise.cDone ? default : new UniTask(p);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise mSource;
            internal Awaiter(Promise source) { mSource = source; }
            public bool IsCompleted => mSource == null || mSource.IsDone;
            public void GetResult() => mSource?.Check();
            public void OnCompleted(Action continuation)
            {
                if (mSource == null) continuation(); else mSource.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Promise<T> mSource;   // null: completed with mResult
        readonly T mResult;
        internal UniTask(Promise<T> source) { mSource = source; mResult = default; }
        internal UniTask(T result) { mSource = null; mResult = result; }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> mTask;
            internal Awaiter(UniTask<T> task) { mTask = task; }
            public bool IsCompleted => mTask.mSource == null || mTask.mSource.IsDone;
            public T GetResult()
            {
                if (mTask.mSource == null) return mTask.mResult;
                mTask.mSource.Check();
                return mTask.mSource.mResult;
            }
            public void OnCompleted(Action continuation)
            {
                if (mTask.mSource == null) continuation(); else mTask.mSource.OnCompleted(continuation);
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    public class UniTaskCompletionSource
    {
        readonly Promise mPromise = new Promise();
        public UniTask Task => new UniTask(mPromise);
        public bool TrySetResult() => mPromise.Set(Promise.cDone);
        public bool TrySetCanceled() => mPromise.Set(Promise.cCanceled);
        public bool TrySetException(Exception exception) => mPromise.Fail(exception);
    }

    public class UniTaskCompletionSource<T>
    {
        readonly Promise<T> mPromise = new Promise<T>();
        public UniTask<T> Task => new UniTask<T>(mPromise);
        public bool TrySetResult(T result) => mPromise.SetResult(result);
        public bool TrySetCanceled() => mPromise.Set(Promise.cCanceled);
        public bool TrySetException(Exception exception) => mPromise.Fail(exception);
    }

    public static class UniTaskExtensions
    {
        // Runs on without a waiter; a failure is logged (cancellation is not).
        public static void Forget(this UniTask task)
        {
            var a = task.GetAwaiter();
            if (a.IsCompleted) Observe(a); else a.OnCompleted(() => Observe(a));
        }

        static void Observe(UniTask.Awaiter a)
        {
            try { a.GetResult(); }
            catch (OperationCanceledException) { }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public static class EnumeratorAsyncExtensions
    {
        // Steps the enumerator now, then once per frame; a yielded IEnumerator runs nested at once,
        // any other yielded value (null, WaitForEndOfFrame, ...) waits for the next frame.
        public static UniTask.Awaiter GetAwaiter(this IEnumerator enumerator)
        {
            var p = new Promise();
            var stack = new Stack<IEnumerator>();
            stack.Push(enumerator);
            bool Step()
            {
                try {
                    while (stack.Count > 0) {
                        var e = stack.Peek();
                        if (!e.MoveNext()) { stack.Pop(); continue; }
                        if (e.Current is IEnumerator inner) { stack.Push(inner); continue; }
                        return true;
                    }
                    p.Set(Promise.cDone);
                } catch (Exception ex) { p.Fail(ex); }
                return false;
            }
            if (Step()) UniTaskLoop.Add(Step, true);
            return new UniTask(p).GetAwaiter();
        }
    }
}

namespace UniRx.Async.CompilerServices
{
    // Runs a boxed state machine; made before the box so every copy of the builder shares it.
    internal sealed class StateMachineRunner<TSM> where TSM : IAsyncStateMachine
    {
        internal TSM mMachine;
        internal readonly Action mMoveNext;
        internal StateMachineRunner() { mMoveNext = () => mMachine.MoveNext(); }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise mPromise;   // made at the first incomplete await or a synchronous failure
        Action mMoveNext;

        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => mPromise == null ? default : new UniTask(mPromise);
        public void Start<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => mPromise?.Set(Promise.cDone);
        public void SetException(Exception exception) => (mPromise ??= new Promise()).Fail(exception);

        public void AwaitOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine)
            where TA : INotifyCompletion where TSM : IAsyncStateMachine
            => awaiter.OnCompleted(Runner(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine)
            where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Runner(ref stateMachine));

        Action Runner<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine
        {
            if (mMoveNext == null) {
                mPromise ??= new Promise();
                var r = new StateMachineRunner<TSM>();
                mMoveNext = r.mMoveNext;
                r.mMachine = stateMachine;   // copied after the fields above are set
            }
            return mMoveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise<T> mPromise;
        Action mMoveNext;
        T mResult;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => mPromise == null ? new UniTask<T>(mResult) : new UniTask<T>(mPromise);
        public void Start<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T result)
        {
            if (mPromise == null) mResult = result; else mPromise.SetResult(result);
        }
        public void SetException(Exception exception) => (mPromise ??= new Promise<T>()).Fail(exception);

        public void AwaitOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine)
            where TA : INotifyCompletion where TSM : IAsyncStateMachine
            => awaiter.OnCompleted(Runner(ref stateMachine));
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA awaiter, ref TSM stateMachine)
            where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(Runner(ref stateMachine));

        Action Runner<TSM>(ref TSM stateMachine) where TSM : IAsyncStateMachine
        {
            if (mMoveNext == null) {
                mPromise ??= new Promise<T>();
                var r = new StateMachineRunner<TSM>();
                mMoveNext = r.mMoveNext;
                r.mMachine = stateMachine;
            }
            return mMoveNext;
        }
    }
}
