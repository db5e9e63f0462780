/*
 * Touchable hole that moves the player to a linked entry point, playing a down or up transition
 * depending on mIsGoDown. It accepts only the matching directional input. Touching it sets a flag
 * that nothing here clears after Awake, and tutorial logic reads that flag to tell whether the
 * hole has been used. As an arrival point, it places the player at its own position, on the stage
 * layer matching its GameObject layer, facing per mIsLookRightOnIn.
 */
using Constant;
using UnityEngine;

public class DepthHole : AreaChangeObjBase, IAreaInObj, IAreaOutObj{
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mLinkToCache;

    [SerializeField] SpriteRenderer[] mLockOnRenderers;
    public bool mIsLookRightOnIn = true;
    [HideInInspector] public bool mIsGoFront;

    bool mIsUsedAreaOut;

    //-------- query --------
    public override bool CanTouchWhenHold(){
        return true;
    }

    public override eActionTips GetLockOnActionTips() {
        return eActionTips.Enter;
    }

    public override bool CanActionByUp() {
        return mIsGoDown == false;
    }

    public override bool CanActionByDown() {
        return mIsGoDown == true;
    }

    //-------- initialize --------
    protected override void Awake() {
        base.Awake();
        // Lamp display is turned off, and any extra lock-on sprites are registered with the base;
        // an empty array registers nothing.
        mIsUsedAreaOut = false;
        needLamp = false;

        if(mLockOnRenderers.Length > 0){
            AppendLockOnSprites(mLockOnRenderers);
        }
    }

    //-------- action fourth --------
    public override void DoTouchAction(){
        // Set before the area change starts, so IsUsedAreaOut reports true from this touch on.
        mIsUsedAreaOut = true;
        GameScene.Instance.ChangeStageArea(mLinkToCache as IAreaInObj, mIsGoDown ? AreaChangeAnim.DepthHoleDown : AreaChangeAnim.DepthHoleUp);
    }

    //-------- IAreaInObj --------
    public AreaInInfo GetAreaInInfo(){
        return new AreaInInfo() {
            mPosition = LitTrans.Position(transform),
            mStageArea = StageArea.FindInParent(this),
            mStageLayer = StageLayer.GetByLayer(gameObject.layer),
            mIsRight = mIsLookRightOnIn,
        };
    }

    //-------- IAreaOutObj --------
    public IAreaInObj GetDestination(){
        return mLinkToCache as IAreaInObj;
    }

    //-------- IAreaInObj --------
    public void OnAreaInCompolete() {}

    //-------- union --------
    public override string ToString() {
        var area = StageArea.TryFindInParent(this);
        if(area != null){
            return area.gameObject.name + "/" + base.ToString();
        }
        return base.ToString();
    }

    //-------- stage event --------
    public bool IsUsedAreaOut()
    {
        return mIsUsedAreaOut;
    }
}
