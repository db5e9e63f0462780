/*
 * Trigger-driven link between stage areas. When the player's collider enters the BoxCollider2D,
 * the player is moved to the linked entry point with no transition animation, unless the player is
 * holding or grabbing something that limits area changes. The inspector reference mLinkToCache is
 * cast to IAreaInObj once in Awake, so the link is fixed after startup. As an entry point itself,
 * the linker places an arriving player at mAnchor and faces them toward the side the anchor lies
 * on.
 */
using UnityEngine;

public class AreaLinker : CacheBehaviour, IAreaInObj, IAreaOutObj {
    //-------- field --------
    public CacheBehaviour mLinkToCache;
    private IAreaInObj mLinkTo;
    public Transform mAreaInLayer;

    [SerializeField] Transform mAnchor;
    [SerializeField] BoxCollider2D mCollider2D;

    //-------- initialize --------
    void Awake(){
        // If the referenced component does not implement IAreaInObj, the cast yields null, and
        // that null is what ChangeStageArea and GetDestination later receive.
        mLinkTo = mLinkToCache as IAreaInObj;
    }

    //-------- start event --------
    void OnTriggerEnter2D(Collider2D collision){
        if(Player.Instance.IsMyCollider(collision)){
            if(Player.Instance.IsHoldOrGrabAreaLimited()){
                return;
            }
            
            GameScene.Instance.ChangeStageArea(mLinkTo, AreaChangeAnim.Non, false);
        }
    }

    void OnDrawGizmos() {
        if(mLinkToCache != null){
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
    public AreaInInfo GetAreaInInfo(){
        // Facing follows the anchor's side. An anchor at x=120 with the linker at x=100 faces
        // right, and an equal x also counts as right.
        return new AreaInInfo() {
            mPosition = LitTrans.Position(mAnchor),
            mStageArea = StageArea.FindInParent(this),
            mStageLayer = StageArea.FindInParent(this).GetDefaultLayer(),
            mIsRight = mAnchor.position.x >= transform.position.x,
        };
    }

    //-------- IAreaOutObj --------
    public IAreaInObj GetDestination(){
        return mLinkTo;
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
}
