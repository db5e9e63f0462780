/*
 * Touchable door that, on an up input, plays touch and open sounds and moves the player to
 * mTargetDoor with the action transition. As an arrival point, it places the player at the door,
 * facing right, and plays the close sound once the area change completes. Whether it can be used
 * while holding something is set per instance.
 */
using Constant;
using UnityEngine;

public class Door : TouchObjBase, IAreaInObj, IAreaOutObj {
    //-------- field --------
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mTargetDoor;
    public bool mIsCanTouchWhenHold = true;
    [HideInInspector] public bool mIsCanEnterWithHold;

    //-------- query --------
    protected override LockOnType GetLockOnType() {
        return LockOnType.ArrowUp;
    }

    public override bool CanActionByUp() {
        return true;
    }

    public override bool CanTouchWhenHold() {
        return mIsCanTouchWhenHold;
    }

    //-------- event --------
    public override void DoTouchAction(){
        PlaySeTouch();
        OnOpenDoor();
    }

    void OnOpenDoor() {
        AudioManager.gi().Play2dSe("openDoor", 1f, 1f);
        GameScene.Instance.ChangeStageArea(mTargetDoor as IAreaInObj, AreaChangeAnim.Action);
    }

    //-------- IAreaInObj --------
    public AreaInInfo GetAreaInInfo(){
        return new AreaInInfo() {
            mPosition = LitTrans.Position(transform),
            mStageArea = StageArea.FindInParent(this),
            mStageLayer = StageLayer.GetByLayer(gameObject.layer),
            mIsRight = true,
        };
    }

    //-------- IAreaInObj --------
    public void OnAreaInCompolete() {
        // Called on the arrival door, so the close sound plays at the destination side.
        AudioManager.gi().Play2dSe("closeDoor", 1f, 1f);
    }

    //-------- IAreaOutObj --------
    public IAreaInObj GetDestination(){
        return mTargetDoor as IAreaInObj;
    }
}
