/*
 * Collectable display whose touch calls CollectAndReaction.
 */
using UniRx.Async;
using UnityEngine;

public class Display : TouchCollectObjBase
{

    //-------------------------------------------------
    //
    //-------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        // Cleared after base.Awake returns, whereas DoorStationClear clears it before calling
        // base.Awake.
        needLamp = false;
    }
    //-------------------------------------------------
    //
    //-------------------------------------------------
    public override void DoTouchAction()
    {
        CollectAndReaction();
    }
}
