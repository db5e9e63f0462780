/*
 * Hose nozzle held by the player. While held, Update stretches a wire from the neck anchor to the
 * parent hose's base anchor, and the wire's x range comes from the hose. Dropping the nozzle hands
 * control to the parent hose instead of placing it.
 */
using UnityEngine;

public class WaterHoseHead : HoldableObject
{
    public Vector3 mHoseNeckAnchor;
    [SerializeField] private WaterHose mParent;
    [SerializeField, Me(false)] private Animator mAnim;
    [SerializeField, Me(true)] private WireCtrl mWireCtrl;

    public override bool InitCache()
    {
        base.InitCache();
        mParent = KuuComp.Get<WaterHose>(this, transform.parent);
        return true;
    }

    protected override void Awake()
    {
        mRenderer = GetComponent<SpriteRenderer>();
        mCollider = GetComponent<BoxCollider2D>();
        mWireCtrl.Init(50);
    }

    public override bool IsWired()
    {
        return true;
    }

    public override void GetWireMinMax(out float min_x, out float max_x)
    {
        mParent.GetMinMaxXes(out min_x, out max_x);
    }

    protected override void Update()
    {
        base.Update();
        // The wire updates only while held; otherwise it keeps its last shape.
        if (!Player.Instance.IsHoldObj(this))
        {
            return;
        }

        var gun_point = transform.TransformPoint(mHoseNeckAnchor);
        var wire_anchor = mParent.GetBaseAnchor();
        mWireCtrl.UpdateWire(gun_point, wire_anchor);
    }

    public override void OnHold(Transform parent)
    {
        transform.parent = parent;
        // The held offset is the negated hold position, with z 1.5 when mIsHoldInside and -1.0
        // otherwise, and scale is reset to one; base OnHold is not called.
        transform.localPosition = new Vector3(-mHoldPosition.x, -mHoldPosition.y, mIsHoldInside ? 1.5f : -1.0f);
        transform.localScale = Vector3.one;
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        // Base OnUnHold is not called, and the given parent, position and layer go unused; the
        // parent hose handles the drop.
        mParent.PutHeadCommon();
    }

    public void StoreSections()
    {
        mWireCtrl.StoreSections();
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        Gizmos.color = Color.magenta;
        // Draws a magenta sphere of radius 2 at the neck anchor.
        KuuGizmos.DrawLocalWireSphere(transform, mHoseNeckAnchor, 2.0f);
    }

    public override void PlayActionIdle()
    {
        // The animator may be absent, so Idle and Walk are skipped without one.
        if (mAnim)
        {
            mAnim.Play("Idle");
        }
    }

    public override void PlayActionWalk()
    {
        if (mAnim)
        {
            mAnim.Play("Walk");
        }
    }
}
