/*
 * Touchable passage that moves the player into the area of mTargetDoor. Pressing up to touch it
 * plays a sound and changes stage area with the action animation. As an arrival point, it reports
 * its own position, area and layer. It needs no lamp and cannot be touched while the player holds
 * an object.
 */
using Constant;
using UnityEngine;

public class LivingWindow : TouchObjBase, IAreaInObj, IAreaOutObj
{
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mTargetDoor;
    [HideInInspector]
    public bool mIsCanEnterWithHold = false;

    public override bool CanActionByUp()
    {
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        needLamp = false;
    }

    //見えてるオブジェクトに触れる
    protected override LockOnType GetLockOnType()
    {
        return LockOnType.ArrowUp;
    }

    public override bool CanTouchWhenHold()
    {
        return false;
    }

    public override void DoTouchAction()
    {
        OnOpenDoor();
    }

    void OnOpenDoor()
    {
        AudioManager.gi().Play2dSe(SeList.Se_1_82_5, 1.0f, 1.0f);
        // The destination must implement IAreaInObj, as the inspector restriction on mTargetDoor
        // requires.
        SingletonMonoBehaviour<GameScene>.Instance.ChangeStageArea(mTargetDoor as IAreaInObj, AreaChangeAnim.Action, true);
    }

    public AreaInInfo GetAreaInInfo()
    {
        AreaInInfo info = new AreaInInfo();
        info.mPosition = LitTrans.Position(transform);
        info.mStageArea = StageArea.FindInParent(this);
        info.mStageLayer = StageLayer.GetByLayer(gameObject.layer);
        info.mIsRight = true;
        return info;
    }
    public void OnAreaInCompolete() { }
    public IAreaInObj GetDestination()
    {
        return mTargetDoor as IAreaInObj;
    }
}
