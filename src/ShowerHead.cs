/*
 * Shower head on a hose that the player holds but that stays tied to its Shower parent. InitCache
 * finds the Shower on the parent transform, and the wire range comes from it. While the head is
 * held, each frame redraws the wire from the shower's base anchor to mHoseNeckAnchor on the head.
 * Letting go hands control back to the Shower.
 */
using UniRx.Async;
using UnityEngine;

public class ShowerHead : HoldableObject
{
	[SerializeField]
	Shower mParent = null;

	[SerializeField, Me(false)]
	Animator mAnim = null;

	[SerializeField, Me(true)]
	WireCtrl mWireCtrl = null;

	public Vector3 mHoseNeckAnchor;

	public override bool InitCache()
	{
		base.InitCache();
		mParent = KuuComp.Get<Shower>( this, transform.parent );
		return true;
	}

	protected override void Awake()
	{
		// Caches the renderer and collider itself instead of calling base.Awake; ChangeSprite and
		// ColliderSize use these fields.
		mRenderer = GetComponent<SpriteRenderer>();
		mCollider = GetComponent<BoxCollider2D>();

		mWireCtrl.Init( 50 );
	}

	public override bool IsWired() => true;

	public override void GetWireMinMax(out float min_x, out float max_x)
	{
		mParent.GetMinMaxXes(out min_x, out max_x);
	}

	protected override void Update()
	{
		base.Update();

		if (Player.Instance.IsHoldObj(this))
		{
			var start_global = mParent.GetBaseAnchor();
			var end_global = transform.TransformPoint(mHoseNeckAnchor);
			mWireCtrl.UpdateWire(start_global, end_global);
		}
	}

	public override void OnHold(Transform parent)
	{
		// Unlike the base, this skips the sound, collider, shadow, held flag and collect steps, so
		// IsHolded stays false for this head.
		transform.parent = parent;
		transform.localPosition = new Vector3(-mHoldPosition.x, -mHoldPosition.y, mIsHoldInside ? 1.5f : -1f);
		transform.localScale = Vector3.one;
	}

	public override void OnUnHold( Transform parent, Vector3 position, int layer, bool toFloor )
	{
		// All arguments are ignored; the Shower decides where the head goes.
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
		KuuGizmos.DrawLocalWireSphere( transform, mHoseNeckAnchor, 2f );
	}

	public override void PlayActionIdle()
	{
		if( mAnim )
		{
			mAnim.Play( "Idle" );
		}
	}
	public override void PlayActionWalk()
	{
		if( mAnim )
		{
			mAnim.Play( "Walk" );
		}
	}
}
