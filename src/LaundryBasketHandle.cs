/*
 * Handle of a laundry basket that is carried like any holdable. It can be locked on only when the
 * player's hands are empty, and the basket component is disabled while it is held. The hold action
 * is offered when the basket is not empty. If the drop spot for a cloth pile is lit, or the debug
 * clear input is on, it spawns a pile under the handle and gives the pile the basket's contents;
 * otherwise it plays a monologue and a short reaction.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

public class LaundryBasketHandle : HoldableObject
{
	[SerializeField, Child( "Handle", true )]
	SpriteRenderer mHandle = null;

	[SerializeField, Child( "LaundryBasket", true )]
	SpriteRenderer mBasketSprite = null;

	[SerializeField, Child( "LaundryBasket", true )]
	LaundryBasket mBasket = null;


	public GameObject mClothPilePrefab = null;

	public override bool CanHoldAction => !mBasket.IsEmpty();
	public override bool WillWorkHoldAction => CheckLamp();
	public override eActionTips GetHoldActionTips()
	{
		return eActionTips.TakeOut;
	}

	public override bool CanLockOn()
	{
		if( Player.Instance.IsHoldAny() || Player.Instance.IsGrabAny() )
			return false;

		return base.CanLockOn();
	}

	protected override void Awake()
	{
		// base.Awake is not called; only the handle and basket sprites are passed to InitTween.
		InitTween( new Renderer[]{ mHandle, mBasketSprite } );
	}

	public override void OnHold(Transform parent)
	{
		base.OnHold(parent);
		mBasket.enabled = false;
	}

	public override void DoHoldAction()
	{
		if( CheckLamp() )
		{
			PutClothPile().Forget();
		}
		else
		{
			CantPutNoLight().Forget();
		}
	}
	bool CheckLamp()
	{
		// The light test uses the cloth pile prefab's collider size, because the pile, not the
		// basket, is what lands at the drop point.
		Vector2 size_boxcol = mClothPilePrefab.GetComponent<BoxCollider2D>().size;

		return Player.Instance.CalcObjUnholdPosIsInLight( size_boxcol ) || Util.IsInputDebugClear();
	}

	public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
	{
		base.OnUnHold(parent, position, layer, toFloor);
		mBasket.enabled = true;
		ActionGuideCtrl.gi().HideGuide();
	}


	// 洗濯カゴから出す
	async UniTask PutClothPile()
	{
		AudioManager.gi().Play2dSe(SeList.otu_otetyou);
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.takeoutitem);

		var pile = Instantiate(mClothPilePrefab, transform);
		var laundry_pile = KuuComp.Get<LaundryClothPile>( this, pile.transform );
		laundry_pile.StartPut(mBasket.SteelContainHoldables());

		AudioManager.gi().Play2dSe(SeList.slide_code);
		Player.Instance.EndBind();
		ActionGuideCtrl.gi().HideGuide();
	}


	async UniTask CantPutNoLight()
	{
		GameScene.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantPutNoLight");

		await Player.Instance.StartBindWithOnetimeAnim( PlayerAction.otto );
		Player.Instance.EndBind();
	}


}
