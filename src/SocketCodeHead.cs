/*
 * Plug end of a cord that the player holds but that stays tied to its SocketCode parent. While the
 * plug is held, each frame redraws the wire from mNeckAnchor on the plug to the socket's base
 * anchor. The wire range and flip positions come from the parent. Holding only reparents and
 * positions the plug, and letting go calls the parent's OnPutHead.
 */
using UnityEngine;

public class SocketCodeHead : HoldableObject
{
	[SerializeField, Parent(true)]
	SocketCode mParent = null;

	[SerializeField, Me(true)]
	WireCtrl mWireCtrl = null;

	public Vector3 mNeckAnchor;

	protected override void Awake()
	{
		mRenderer = GetComponent<SpriteRenderer>();
		mCollider = GetComponent<BoxCollider2D>();

		mWireCtrl.Init( 50 );
	}

	public override bool IsWired() => true;

	public override void GetWireMinMax( out float min_x, out float max_x )
	{
		mParent.GetMinMaxXes( out min_x, out max_x );
	}

	protected override void Update()
	{
		base.Update();

		if( Player.Instance.IsHoldObj(this) )
		{
			var global_head = transform.TransformPoint( mNeckAnchor );
			var global_end = mParent.GetBaseAnchor();

			mWireCtrl.UpdateWire( global_head, global_end );
		}
	}

	public override void OnHold(Transform parent)
	{
		transform.parent = parent;
		// As in ShowerHead, the base OnHold steps are skipped, so IsHolded stays false and the
		// collider is left as it was.
		transform.localPosition = new Vector3(-mHoldPosition.x, -mHoldPosition.y, mIsHoldInside ? 1.5f : -1f);
		transform.localScale = Vector3.one;
	}

	public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
	{
		// All arguments are ignored; the parent handles the drop.
		mParent.OnPutHead();
	}

	public void StoreSections()
	{
		mWireCtrl.StoreSections();
	}

	public void GetFlipPosXes( out float left_pos, out float right_pos )
	{
		mParent.GetFlipPosXes( out left_pos, out right_pos );
	}

	public void GetMinMaxXes( out float min_x, out float max_x )
	{
		mParent.GetMinMaxXes( out min_x, out max_x );
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();

		Gizmos.color = Color.magenta;
		KuuGizmos.DrawLocalWireSphere( transform, mNeckAnchor, 2f );
	}

	public SocketCode GetParent() { return mParent; }
}
