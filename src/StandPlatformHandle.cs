/*
 * Handle of a step platform that is held like any holdable. It can't be placed in a place area and
 * can't be locked on once the platform has landed. Its hold action is always offered and checks
 * whether the drop spot for this collider's size is lit. If it is, the player sets the platform
 * down and climbs it; otherwise a monologue and a reaction play. mIsAlreadyHold becomes true on
 * the first hold and stays true.
 */
using UniRx.Async;
using UnityEngine;

public class StandPlatformHandle : HoldableObject
{
	bool mIsAlreadyHold = false;

	[SerializeField, Child( "StandPlatform", true )]
	StandPlatform mStandPlatform = null;

	[SerializeField, Child( "StandPlatform", true )]
	SpriteRenderer mStandSprite = null;

	[SerializeField, Child( "StandPlatformHandle", true )]
	SpriteRenderer mHandleSprite = null;

	[SerializeField, Child( "SmallStepLadder_Back", true )]
	SpriteRenderer mStandBackSprite = null;

	public override bool CanPutToPlaceArea => false;

	protected override void Awake()
	{
		// base.Awake is not called; InitTween gets the stand, handle and back sprites.
		InitTween( new Renderer[] { mStandSprite, mHandleSprite, mStandBackSprite } );
	}

	public override bool CanHoldAction => true;
	public override bool WillWorkHoldAction => CheckLamp();
	public override eActionTips GetHoldActionTips()
	{
		return eActionTips.Step;
	}

	public override void DoHoldAction()
	{
		DoHoldActionImpl().Forget();
	}
	async UniTask DoHoldActionImpl()
	{
		bool is_in_light = CheckLamp();
		if (is_in_light)
		{
			ActionGuideCtrl.gi().HideGuide();

			await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.unholditem);
			AudioManager.gi().Play2dSe(SeList.otu_otetyou);

			Player.Instance.CalcObjUnholdPos();
			// The player lets go first, then OnUnHold moves the platform under the current stage
			// area at the unhold point as a floor drop, so shadow and perspective return.
			Player.Instance.UnHoldObj(this);
			OnUnHold(GameScene.Instance.CurrentStageArea.transform, Player.Instance.CalcObjUnholdPos(), Player.Instance.gameObject.layer, true);

			// The player stays bound until the climb finishes.
			await mStandPlatform.ClimbToStandByHandle();

			Player.Instance.EndBind();
		}
		else
		{
			GameScene.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantPutNoLight");

			await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.otto);
			Player.Instance.EndBind();
		}
	}

	bool CheckLamp()
	{
		// Uses this object's own collider size, unlike the laundry basket, which checks the pile
		// it will spawn.
		Vector2 size_boxcol = GetComponent<BoxCollider2D>().size;

		return Player.Instance.CalcObjUnholdPosIsInLight( size_boxcol ) || Util.IsInputDebugClear();
	}



	public override bool CanLockOn()
	{
		return base.CanLockOn() && !mStandPlatform.IsLanded();
	}

	public override void OnHold(Transform parent)
	{
		base.OnHold(parent);
		mStandPlatform.OnHold();
		mIsAlreadyHold = true;
	}

	public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
	{
		base.OnUnHold(parent, position, layer, toFloor);
		mStandPlatform.OnUnHold();
		ActionGuideCtrl.gi().HideGuide();
	}


	public bool IsAlreadyHold()
	{
		return mIsAlreadyHold;
	}
}
