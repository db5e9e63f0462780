/*
 * Base behaviour for objects the player picks up, carries and sets down. OnHold parents the object
 * to the holder with mHoldPosition on the holder's origin, turns off the collider, perspective
 * movement and shadow, marks it held and tries to collect it. OnUnHold reverses this at a world
 * position and brings the shadow back only on a floor drop. LockOn and LockOff work as a pair: one
 * swaps the layer and sets a shader flag, the other restores the saved layer and clears the flag.
 * Subclasses change behaviour through the virtual hold-action, wire, collect and animation
 * members.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class HoldableObject : ActionObjBase, ICollectObj
{
	public Vector2 mHoldPosition = Vector2.zero;
	/// <summary>
	/// When true the held object sits at local z 1.5 under the holder, otherwise at -1; see OnHold.
	/// </summary>
	public bool mIsHoldInside;

	[SerializeField]
	protected string mHoldCaption = null;

	[SerializeField, Me]
	protected MovePerspective mMoveComponent = null;

	[SerializeField, Child( "Shadow" )]
	Transform mShadow = null;

	private bool mIsHolded = false;
	/// <summary>
	/// Set at the start of HideFadeCore and never cleared, because the object is destroyed when the
	/// fade ends; it keeps CanLockOn false during the fade.
	/// </summary>
	private bool mIsHideFade = false;

	private int mOrderOffset = 0;
	/// <summary>
	/// Z shift per order step used in EnableShadowAndPers: an offset of 3 moves z by 0.03.
	/// </summary>
	private const float cOrderZPerOffset = 0.01f;


	public virtual bool CanPutToPlaceArea => true;

	public override bool CanLockOn()
	{
		return !mIsHideFade && base.CanLockOn();
	}


	virtual public bool CanHoldAction => false;
	virtual public bool WillWorkHoldAction => true;
	virtual public eActionTips GetHoldActionTips() { return eActionTips.Non; }
	public override eActionTips GetLockOnActionTips() => eActionTips.Hold;

	virtual public void DoHoldAction()
	{
	}
	virtual public bool IsWired() => false;
	virtual public void GetWireMinMax(out float min_x, out float max_x)
	{
		min_x = 0f;
		max_x = 0f;
	}

	public override bool InitCache()
	{
		return base.InitCache();
	}

	/// <summary>
	/// Layer saved by LockOn so LockOff can put it back; if LockOff runs without a prior LockOn it
	/// sets layer 0.
	/// </summary>
	int cachedLayer = 0;
	static readonly int IsLockOnHoldableObject = Shader.PropertyToID( "_IsLockOnHoldableObject" );
	public override void LockOn()
	{
		base.LockOn();

		GameObject go = this.gameObject;
		cachedLayer = go.layer;
		go.layer = 21;

		foreach( var renderer in mLockRenderers )
		{
			renderer.material.SetFloat( IsLockOnHoldableObject, 1.0f );
		}
	}
	public override void LockOff()
	{
		base.LockOff();

		gameObject.layer = cachedLayer;

		foreach (var renderer in mLockRenderers)
		{
			renderer.material.SetFloat( IsLockOnHoldableObject, 0.0f );
		}
	}


	public void OnStartPlaceArea()
	{
		DisableShadowAndPers();
	}

	public void OnStock( Transform parent, Vector3 local_pos )
	{
		transform.parent = parent;
		transform.localPosition = local_pos;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;

		DisableShadowAndPers();
		DisableCollider();
	}

	virtual public void OnHold( Transform parent )
	{
		transform.parent = parent;
		// Negating mHoldPosition puts that local point on the parent's origin: a hold point of
		// (0.2, 0.5) gives local (-0.2, -0.5).
		transform.localPosition = new Vector3( -mHoldPosition.x, -mHoldPosition.y, mIsHoldInside ? 1.5f : -1f );
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;

		AudioManager.gi().Play2dSe(SeList.ph_grab);

		DisableShadowAndPers();
		DisableCollider();

		mIsHolded = true;

		GameScene.Instance.TryCollectObj( this );

		TryShowHoldMonologue();
	}

	virtual public void OnUnHold( Transform parent, Vector3 position, int layer, bool toFloor )
	{
		// World position is set before reparenting; assigning transform.parent keeps the world
		// position, so the object stays where it was dropped.
		transform.position = position;
		transform.parent = parent;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;

		if (!Global.gi().IsLevelStartEasing())
			AudioManager.gi().Play2dSe(SeList.otu_otetyou);

		EnableCollider();

		mIsHolded = false;

		// Shadow and perspective come back only on a floor drop; otherwise they stay off, as
		// OnHold left them.
		if( toFloor )
		{
			EnableShadowAndPers();
		}
	}

	public bool IsHolded()
	{
		return mIsHolded;
	}

	protected void EnableShadowAndPers()
	{
		if( mMoveComponent )
		{
			mMoveComponent.StartPerse();
		}

		if (mShadow)
		{
			mShadow.gameObject.SetActive(true);
		}

		// Skipped at zero; otherwise each call shifts z by mOrderOffset × 0.01 from its current
		// value.
		if( mOrderOffset != 0 )
			transform.z( transform.position.z + ( mOrderOffset * cOrderZPerOffset ) );
	}

	public void DisableShadowAndPers()
	{
		if (mMoveComponent)
		{
			mMoveComponent.InitIfNot();
			mMoveComponent.StopPerse();
		}

		if (mShadow)
		{
			mShadow.gameObject.SetActive(false);
		}
	}


	virtual public string GetCollectObjId()
	{
		return this.gameObject.name;
	}

	public Sprite GetCollectObjSprite()
	{
		var sr = GetComponent<SpriteRenderer>();
			if( sr )
				return sr.sprite;

		return null;
	}

	public PlaceArea TryGetPlacedArea()
	{
		// Finds the nearest PlaceArea on this object or its ancestors, or null when there is none.
		return transform.GetComponentInParent<PlaceArea>();
	}


	protected override void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		KuuGizmos.DrawLocalWireSphere( transform, mHoldPosition );

		base.OnDrawGizmos();
	}

	bool mIsValidCollect = true;
	public virtual bool IsValidCollect()
	{
		return mIsValidCollect;
	}

	public void ChangeSprite( Sprite sp )
	{
		mRenderer.sprite = sp;
	}

	virtual public void PlayActionIdle()
	{
	}
	virtual public void PlayActionWalk()
	{
	}

	public Vector2 ColliderSize => ( (BoxCollider2D)mCollider ).size;

	public void SetOrderOffset( int order_offset )
	{
		mOrderOffset = order_offset;
	}

	virtual public void HideFade()
	{
		HideFadeCore().Forget();
	}
	async UniTask HideFadeCore()
	{
		mIsHideFade = true;

		// The shadow's starting colour is read once, so each frame scales the original alpha: a
		// start alpha of 0.6 at t = 0.5 gives 0.3.
		Color shadow_color_start = mShadow != null ? mShadow.GetComponent<SpriteRenderer>().color : Color.white;
		await Task.ForNrm( 1f, (t)=>
		{
			ChangeRenderersColorAll( KuuColor.ColorWithAlpha( Color.white, 1f - t ) );
			if( mShadow )
			{
				mShadow.GetComponent<SpriteRenderer>().color = KuuColor.ColorWithAlpha( shadow_color_start, shadow_color_start.a * (1f-t) );
			}
		} );

		Destroy( gameObject );
	}

	public Renderer GetRenderer() { return mRenderer; }



	protected bool HasHoldCaption() => !string.IsNullOrEmpty( mHoldCaption );

	/// <summary>
	/// A set caption takes priority; otherwise the collect monologue plays only if IsValidCollect,
	/// so subclasses that return false stay silent.
	/// </summary>
	void TryShowHoldMonologue()
	{
		if( HasHoldCaption() )
		{
			ShowTouchCaption( mHoldCaption );
		}
		else if( IsValidCollect() )
		{
			GameScene.Instance.Monologue.PlayTextCollectObj( this );
		}
	}
}
