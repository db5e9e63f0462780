/*
 * Trigger-based area link in which the destination is chosen at the moment of use. While the game
 * scene reports that it is ready to start the house QTE, the player is sent to mLinkToHouseQte;
 * otherwise the player goes to the link cached in Awake. Entering the trigger moves the player
 * with no transition animation, unless a hold or grab limits area changes. As an arrival point,
 * the linker places the player at mAnchor, facing toward the anchor's side.
 */
using UnityEngine;

public class AreaLinkerToHouseQte : CacheBehaviour, IAreaInObj, IAreaOutObj{
    //-------- field --------
    public CacheBehaviour mLinkToCache;
    private IAreaInObj mLinkTo;
    /// <summary>
    /// The Restrict attribute limits this inspector field to IAreaInObj components. Unlike
    /// mLinkToCache, it is cast at each use rather than cached in Awake.
    /// </summary>
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mLinkToHouseQte;

    [SerializeField] Transform mAnchor;
    [SerializeField] BoxCollider2D mCollider2D;

    //-------- initialize --------
    void Awake() {
        mLinkTo = mLinkToCache as IAreaInObj;
    }

    //-------- start event --------
    void OnTriggerEnter2D(Collider2D collision){
        if(Player.Instance.IsMyCollider(collision)){
            if(Player.Instance.IsHoldOrGrabAreaLimited()){
                return;
            }
            
            GameScene.Instance.ChangeStageArea(GetDestination(), AreaChangeAnim.Non, false);
        }
    }

    void OnDrawGizmos() {
        if (mLinkToCache != null) {
            SoldanexGizmos.DrawLabelFormat(transform.position, "=>{0}/{1}", StageArea.FindInParent(mLinkToCache).gameObject.name, mLinkToCache.gameObject.name);
        }
        Color col = Color.cyan;
        col.a = 0.3f;
        Gizmos.color = col;
        Gizmos.DrawCube(mCollider2D.bounds.center, mCollider2D.bounds.size);

        col = Color.cyan;
        Gizmos.color = col;
        Gizmos.DrawWireCube(mCollider2D.bounds.center, mCollider2D.bounds.size);

        Gizmos.DrawLine(transform.position, mAnchor.transform.position);
        Gizmos.DrawWireSphere(mAnchor.transform.position, 10f);
    }

    //-------- IAreaInObj --------
    public AreaInInfo GetAreaInInfo() {
        return new AreaInInfo() {
            mPosition = LitTrans.Position(mAnchor),
            mStageArea = StageArea.FindInParent(this),
            mStageLayer = StageArea.FindInParent(this).GetDefaultLayer(),
            mIsRight = mAnchor.position.x >= transform.position.x,
        };
    }

    //-------- IAreaOutObj --------
    public IAreaInObj GetDestination() {
        // Checked on every call, so the same linker can route differently before and after the
        // house QTE becomes ready.
        if (GameScene.Instance.IsReadyToStartHouseQte()) {
            return mLinkToHouseQte as IAreaInObj;
        } else {
            return mLinkTo;
        }
    }

    public void OnAreaInCompolete() { }

    //-------- union --------
    public override string ToString() {
        var area = StageArea.TryFindInParent(this);
        if (area != null) {
            return area.gameObject.name + "/" + base.ToString();
        }
        return base.ToString();
    }
}
