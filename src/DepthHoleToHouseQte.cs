/*
 * Touchable hole whose destination switches to mLinkToHouseQte whenever the game scene is ready to
 * start the house QTE, and to mLinkToCache otherwise. Touching it records use, then changes area
 * with a down or up transition per mIsGoDown; only the matching directional input triggers it.
 * Arriving through it always faces right, at this object's position and on the stage layer of its
 * GameObject layer.
 */
using UnityEngine;

public class DepthHoleToHouseQte : AreaChangeObjBase, IAreaInObj, IAreaOutObj {
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mLinkToCache;

    [SerializeField] SpriteRenderer[] mLockOnRenderers;
    [HideInInspector] public bool mIsGoFront;
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mLinkToHouseQte;

    bool mIsUsedAreaOut;

    //-------- query --------
    public override bool CanTouchWhenHold() {
        return true;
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
        mIsUsedAreaOut = false;
        needLamp = false;

        // An empty lock-on renderer array skips registration, and lamp display stays off either
        // way.
        if (mLockOnRenderers.Length > 0) {
            AppendLockOnSprites(mLockOnRenderers);
        }
    }

    //-------- action fourth --------
    public override void DoTouchAction() {
        mIsUsedAreaOut = true;
        // Routing through GetDestination means the house QTE check happens at touch time, not at
        // load time.
        GameScene.Instance.ChangeStageArea(GetDestination(), mIsGoDown ? AreaChangeAnim.DepthHoleDown : AreaChangeAnim.DepthHoleUp);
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

    //-------- IAreaOutObj --------
    public IAreaInObj GetDestination() {
        if (GameScene.Instance.IsReadyToStartHouseQte()) {
            return mLinkToHouseQte as IAreaInObj;
        }else{
            return mLinkToCache as IAreaInObj;
        }
    }

    //-------- IAreaInObj --------
    public void OnAreaInCompolete() { }

    //-------- union --------
    public override string ToString() {
        var area = StageArea.TryFindInParent(this);
        if (area != null) {
            return area.gameObject.name + "/" + base.ToString();
        }
        return base.ToString();
    }

    //-------- stage event --------
    public bool IsUsedAreaOut() {
        return mIsUsedAreaOut;
    }
}
