// TimeManager (game clock), KuuTime/SoldanexTime (static access to it and waits on it).
using UniRx.Async;
using UnityEngine;

/// <summary>The game clock: delta time scaled by the time speed. Global adds it and ticks it; one made on demand ticks itself.</summary>
public class TimeManager : SingletonBehaviourCreateDontDestroy<TimeManager>
{
    float mTime;
    float mTimeSpeed = 1f;
    bool mIsTickedByGlobal;

    protected override void Awake()
    {
        base.Awake();
        mIsTickedByGlobal = GetComponent<GlobalBase>() != null;
    }

    void Update()
    {
        if (!mIsTickedByGlobal) ExecUpdate();
    }

    public void ExecUpdate() => mTime += GetDeltaTime();
    public float GetDeltaTime() => Time.deltaTime * mTimeSpeed;
    public float GetTime() => mTime;
    public float GetTimeSpeed() => mTimeSpeed;
}

public static class KuuTime
{
    public static float Dt => TimeManager.gi().GetDeltaTime();
    public static float Time => TimeManager.gi().GetTime();

    /// <summary>True in the frame where the game time crosses a multiple of interval.</summary>
    public static bool IsIntervalByDt(float interval)
    {
        if (interval <= 0f) return true;
        float now = Time;
        return Mathf.FloorToInt(now / interval) != Mathf.FloorToInt((now - Dt) / interval);
    }

    /// <summary>True when just lies in [min(time, prev_time), max(time, prev_time)).</summary>
    public static bool IsJustTime(float time, float prev_time, float just)
    {
        return Mathf.Min(time, prev_time) <= just && just < Mathf.Max(time, prev_time);
    }

    /// <summary>Ends after sec seconds of game time, on the frame loop.</summary>
    public static async UniTask Wait(float sec)
    {
        for (float t = 0f; t < sec - 1e-4f; t += Dt) await UniTask.Yield();
    }
}

public static class SoldanexTime
{
    public static float Dt => KuuTime.Dt;
    public static UniTask Wait(float sec) => KuuTime.Wait(sec);
}
