/*
 * Clears once the pigeon reaches its clear position, checked each frame the ghost can act. Clear
 * clears the pigeon before the ghost itself.
 */
using UnityEngine;
using KuuLibrary;
using KuuStandard;

public class GhostPlayPigeon : Ghost
{
    public Pigeon mPigeon;

    protected override void Update()
    {
        base.Update();

        if (!IsCanAction())
        {
            return;
        }

        if (mPigeon.IsReachToClearPos())
        {
            Clear();
        }
    }

    public override UniRx.Async.UniTask Clear()
    {
        mPigeon.Clear();

        return base.Clear();
    }
}
