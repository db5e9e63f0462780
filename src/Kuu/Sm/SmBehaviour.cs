// Behaviour with its own state machine; Update steps it at most once a frame.
using System;
using UniRx.Async;
using UnityEngine;

public class SmBehaviour : CacheBehaviour, IUseSm
{
    [NonSerialized] private SmKeeper mSmKeeper;
    private int mSmFrame = -1;

    public SmKeeper GetSmKeeper() => mSmKeeper ??= new SmKeeper();

    public bool IsFirstStep() => Sm.IsFirstStep(this);
    public bool IsState(SmExe exe) => Sm.IsState(this, exe);
    public void Set(SmExe exe) => Sm.Set(this, exe);
    public void SetTask(UniTask task) => Sm.SetTask(this, task);

    protected virtual void Update()
    {
        if (mSmFrame == Time.frameCount) return;
        mSmFrame = Time.frameCount;
        Sm.Update(this);
    }
}
