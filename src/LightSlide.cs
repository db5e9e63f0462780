/*
 * Grabbable object tied to a ghost alpha controller. It can be locked on only while the controller
 * reports it as existing and visible. If it is released while invisible, it fades out, returns to
 * the parent, position, rotation and layer recorded in Awake, and then appears again. The alpha
 * updates every frame, but visibility follows the lamp only while the game is playable.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

public class LightSlide : GrabObject
{
    UnityEngine.Vector3 mInitialPos;
    float mInitialPosX;

    Quaternion mInitialRot;
    Transform mInitialParent;
    int mInitialLayer;
    [SerializeField][Me(true)] GhostObjAlphaCtrl mAlphaCtrl;

    protected override void Awake()
    {
        base.Awake();
        needLamp = false;

        // The initial state is captured here, before any grab changes the parent or layer.
        mInitialLayer = gameObject.layer;
        mInitialRot = transform.rotation;
        mInitialPos = transform.position;
        mInitialParent = transform.parent;
    }

    public override bool CanLockOn()
    {
        if (!mAlphaCtrl.IsExist() || !mAlphaCtrl.IsVisible())
        {
            return false;
        }
        return base.CanLockOn();
    }

    protected override void Update()
    {
        base.Update();

        mAlphaCtrl.UpdateAlphaBoth();
        if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            return;
        }
        mAlphaCtrl.UpdateVisibleWithLamp();
    }
    public override void OnUnGrab(ref HoldableObject next_hold)
    {
        if (!mAlphaCtrl.IsVisible())
        {
            // Forget starts the reset without making the release call wait for the fade.
            Reset().Forget();
        }
        else
        {
            base.OnUnGrab(ref next_hold);
        }
    }

    async UniTask Reset()
    {
        mAlphaCtrl.Disappear();
        // base.OnUnGrab clears its ref argument, so a throwaway local takes the result.
        HoldableObject dummy = null;
        base.OnUnGrab(ref dummy);
        // Waits for the fade to finish before moving the object, so the jump back happens while it
        // is hidden.
        await UniTask.WaitUntil(() => mAlphaCtrl.IsEndDisappear());
        transform.parent = mInitialParent;
        transform.position = mInitialPos;
        transform.rotation = mInitialRot;
        gameObject.layer = mInitialLayer;
        mAlphaCtrl.Appear();
    }
}
