// State machine: each owner keeps an SmKeeper; a state is a step method run once per Update, or a running task.
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public delegate void SmExe();
public delegate UniTask SmTaskFunc();

public interface IUseSm
{
    SmKeeper GetSmKeeper();
}

public class SmKeeper
{
    internal SmExe mExe;
    internal UniTask mTask;
    internal bool mIsTask;
    internal int mStep;     // runs done in the current state
    internal int mSerial;   // bumped by every Set/SetTask
    internal float mTime, mPrevTime;
    internal int mEnterFrame = -1;

    internal void Enter(SmExe exe, bool is_task, UniTask task)
    {
        mExe = exe;
        mIsTask = is_task;
        mTask = task;
        mStep = 0;
        mTime = 0f;
        mPrevTime = float.NegativeInfinity;
        mSerial++;
        mEnterFrame = Time.frameCount;
    }
}

public static class Sm
{
    static SmKeeper K<T>(T owner) where T : IUseSm => owner.GetSmKeeper();

    public static void Set<T>(T owner, SmExe exe) where T : IUseSm => K(owner).Enter(exe, false, default);

    // The task is already running; the state stays "task" until something sets another state.
    // A task that already ended after setting a state this frame leaves that state in place.
    // Nobody else may await it, so a failure is logged here.
    public static void SetTask<T>(T owner, UniTask task) where T : IUseSm
    {
        var k = K(owner);
        task.Forget();
        if (task.IsCompleted && !k.mIsTask && k.mEnterFrame == Time.frameCount) return;
        k.Enter(null, true, task);
    }

    public static void Update<T>(T owner) where T : IUseSm
    {
        var k = K(owner);
        if (k.mIsTask || k.mExe == null) return;
        if (k.mStep > 0)
        {
            k.mPrevTime = k.mTime;
            k.mTime += KuuTime.Dt;
        }
        int serial = k.mSerial;
        k.mExe();
        if (serial == k.mSerial) k.mStep++;
    }

    public static bool IsFirstStep<T>(T owner) where T : IUseSm => K(owner).mStep == 0;
    public static bool IsState<T>(T owner, SmExe exe) where T : IUseSm
    {
        var k = K(owner);
        return !k.mIsTask && k.mExe == exe;
    }
    public static bool IsStateAny<T>(T owner, params SmExe[] exes) where T : IUseSm
    {
        foreach (var exe in exes)
            if (IsState(owner, exe)) return true;
        return false;
    }
    public static bool IsTask<T>(T owner) where T : IUseSm => K(owner).mIsTask;
    public static bool IsTask<T>(T owner, UniTask task) where T : IUseSm
    {
        var k = K(owner);
        return k.mIsTask && EqualityComparer<UniTask>.Default.Equals(k.mTask, task);
    }
    public static UniTask GetTask<T>(T owner) where T : IUseSm
    {
        var k = K(owner);
        return k.mIsTask ? k.mTask : UniTask.CompletedTask;
    }

    public static float GetTime<T>(T owner) where T : IUseSm => K(owner).mTime;
    // True in the step where the state's time reaches `time`.
    public static bool IsTime<T>(T owner, float time) where T : IUseSm
    {
        var k = K(owner);
        return k.mPrevTime < time && time <= k.mTime;
    }
    public static bool IsGrEqTime<T>(T owner, float time) where T : IUseSm => K(owner).mTime >= time;
    public static bool IsLsTime<T>(T owner, float time) where T : IUseSm => K(owner).mTime < time;
}
