/*
 * Balloon with a light that is reachable through a static instance set in Awake, so gi returns the
 * last one awakened. Awake saves the starting parent, pose and layer. Each frame updates alpha and
 * the light; while the scene is playable it also updates visibility from lamps, starts
 * disappearing when unseen and not held, and returns to the saved start once the disappearance
 * ends. It can't be placed in a place area, and it can't be locked on while invisible.
 */
using UniRx.Async;
using UnityEngine;

public class LightBalloon : HoldableObject
{
	[SerializeField, Me(false)]
	Animator mAnim = null;

	[SerializeField, Child( "LampCheck", true )]
	BoxCollider2D mLampCheckCol = null;

	[SerializeField, Child( "Anchor/LightAnchor/LightBalloonLight", true )]
	LightBalloonLight mLightBalloonLight = null;

	[SerializeField, Child( "Anchor/LightAnchor/LightBalloonLight", true )]
	SpriteRenderer mLightSprite = null;


	[SerializeField, Me]
	GhostObjAlphaCtrl mAlphaCtrl = null;

	Vector3 mInitialPos;
	float mInitialPosX;
	Quaternion mInitialRot;
	Transform mInitialParent;
	int mInitialLayer;

	static LightBalloon instance = null;
	public static LightBalloon gi() { return instance; }

	protected override void Awake()
	{
		InitTween( new Renderer[]{ mRenderer, mLightSprite } );

		instance = this;


		needLamp = false;

		mInitialLayer = gameObject.layer;
		mInitialRot = transform.rotation;
		mInitialPos = transform.position;
		mInitialParent = transform.parent;
	}

	public override bool CanPutToPlaceArea => false;

	public override bool CanLockOn()
	{
		// 透明度が十分でなければLockOnできない
		if (!mAlphaCtrl.IsVisible())
			return false;

		return base.CanLockOn();
	}

	protected override void Update()
	{
		base.Update();

		mAlphaCtrl.UpdateAlphaBoth();
		mLightBalloonLight.MyUpdate( mAlphaCtrl );

		// Alpha and light keep updating when the scene is not playable; only visibility and the
		// reset pause.
		if( !GameScene.Instance.IsPlayable() )
			return;

		mAlphaCtrl.UpdateVisibleWithLamp();

		if (!IsHolded())
		{
			mAlphaCtrl.StartDisappearIfNotVisible();
		}

		if (mAlphaCtrl.IsEndDisappear())
		{
			Reset();
		}
	}

	void Reset()
	{
		transform.parent = mInitialParent;
		transform.position = mInitialPos;
		transform.rotation = mInitialRot;
		gameObject.layer = mInitialLayer;
		EnableCollider();

		// Restores shadow and perspective as on a floor drop, then resets the alpha controller and
		// the light.
		EnableShadowAndPers();

		mAlphaCtrl.Reset();
		mLightBalloonLight.Reset();
	}

	public override void PlayActionIdle()
	{
		if (mAnim)
		{
			mAnim.Play( "Idle" );
		}
	}

	public override void PlayActionWalk()
	{
		if (mAnim)
		{
			mAnim.Play( "Walk" );
		}
	}

	public void StartFly()
	{
		mLightBalloonLight.StartFly();
	}

	public bool IsLightExist()
	{
		return mLightBalloonLight.IsNoFlyStable();
	}
}
