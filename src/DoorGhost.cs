/*
 * Door that also acts as a gate that fades in and out. Open and Close flip a visibility flag, and
 * Update passes that flag to GhostUtil.CtrlAlpha every frame, which updates mAlpha and the
 * renderer. The async calls finish once alpha reaches fully opaque or fully transparent. While
 * hidden, the door refuses lock-on and so cannot be used. Touching it plays the open sound and
 * changes area to mTargetDoor with the action transition, and arriving through it plays the close
 * sound.
 */
using Constant;
using UniRx.Async;
using UnityEngine;

public class DoorGhost : TouchObjBase, IAreaInObj, IAreaOutObj, IGate{
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mTargetDoor;

    bool mVisible = true;
    float mAlpha = 1f;

    //-------- query --------
    public override bool CanActionByUp() {
        return true;
    }
    
    public override bool CanTouchWhenHold() {
        return true;
    }

    //-------- initialize --------
    protected override void Awake() {
        base.Awake();
        needLamp = false;
    }

    //-------- query --------
    protected override LockOnType GetLockOnType() {
        return LockOnType.ArrowUp;
    }

    //-------- ctrl --------
    protected bool CtrlAlpha() {
        return GhostUtil.CtrlAlpha(ref mRenderer, ref mAlpha, mVisible);
    }

    //-------- method --------
    protected void ResetAlpha() {
        GhostUtil.ResetAlpha(ref mRenderer, ref mAlpha, mVisible);
    }

    //-------- query --------
    public override bool CanLockOn() {
        // Hidden ghost doors refuse lock-on before any base checks run.
        if(mVisible == false) {
            return false;
        }
        return base.CanLockOn();
    }

    //-------- start event --------
    protected override void Update() {
        base.Update();
        CtrlAlpha();
    }

    //-------- stage evnet --------
    private void Show() {
        mVisible = true;
    }

    private void Hide() {
        mVisible = false;
    }

    //-------- action fourth --------
    public override void DoTouchAction() {
        OnOpenDoor();
    }

    void OnOpenDoor() {
        AudioManager.gi().Play2dSe("openDoor", 1f, 1f);
        GameScene.Instance.ChangeStageArea(mTargetDoor as IAreaInObj, AreaChangeAnim.Action);
    }

    //-------- IAreaInObj --------
    public AreaInInfo GetAreaInInfo() {
        return new AreaInInfo() {
            mPosition = LitTrans.Position(transform),
            mStageArea = StageArea.FindInParent(this),
            mStageLayer = StageLayer.GetByLayer(gameObject.layer),
            mIsRight = true,
        };
    }

    //-------- IAreaInObj --------
    public void OnAreaInCompolete() {
        AudioManager.gi().Play2dSe("closeDoor", 1f, 1f);
    }

    //-------- IAreaOutObj --------
    public IAreaInObj GetDestination() {
        return mTargetDoor as IAreaInObj;
    }

    //-------- IGate --------
    public bool IsOpen() {
        return mVisible;
    }

    public async UniTask Open() {
        Show();
        // mAlpha only changes through CtrlAlpha in Update or through ResetAlpha, so this wait
        // relies on Update running.
        await UniTask.WaitWhile(() => {
            return mAlpha < 1f;
        });
    }

    public async UniTask Close() {
        Hide();
        await UniTask.WaitWhile(() => {
            return mAlpha > 0f;
        });
    }

    /// <summary>
    /// Instant variant: sets the flag and snaps the alpha through GhostUtil.ResetAlpha, leaving no
    /// fade to wait for.
    /// </summary>
    public void OpenNoReaction() {
        Show();
        ResetAlpha();
    }

    public void CloseNoReaction() {
        Hide();
        ResetAlpha();
    }
}
