/*
 * Counts activations from its inputs and passes one activation on to mLinkTo when the count
 * reaches the number of entries in mLinkFrom. Init adds one activation for each flag in
 * mLinkFromFlags whose progress is already done. Deactivation is not supported.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class SwitchAnd : CacheBehaviour, ISwitch
{
    [Restrict(typeof(ISwitch))] public CacheBehaviour mLinkTo;
    public List<CacheBehaviour> mLinkFrom;
    public string[] mLinkFromFlags;
    int mActivateCount = 0;

    public void Init()
    {
        foreach (var flag in mLinkFromFlags)
        {
            if (SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(flag))
            {
                Activate();
            }
        }
    }

    public void Activate()
    {
        // Fires only when the count exactly equals the input count. With three inputs, the third
        // call activates the target, and later calls pass nothing on.
        mActivateCount += 1;
        if (mActivateCount == mLinkFrom.Count)
        {
            (mLinkTo as ISwitch).Activate();
        }
    }

    public async UniTask ActivateAsync()
    {
        // Same counting as Activate, but awaits the target's asynchronous activation.
        mActivateCount += 1;
        if (mActivateCount == mLinkFrom.Count)
        {
            await (mLinkTo as ISwitch).ActivateAsync();
        }
    }

    public void Deactivate()
    {
        throw new System.NotSupportedException();
    }

    public UniTask DeactivateAsync()
    {
        throw new System.NotSupportedException();
    }

    public bool IsActivated()
    {
        // True only while the count equals the number of inputs.
        return mActivateCount == mLinkFrom.Count;
    }
    
    public static void TryRegisterFrom(ISwitch sw, CacheBehaviour from)
    {
    }
}
