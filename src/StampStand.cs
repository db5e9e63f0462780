/*
 * Stamp stand for the StampCard the player holds. It locks on as a combination only while the card
 * lacks this stand's stamp index. Touching it then plays a swing-down animation and marks the
 * stamp as collected on the card. A card that already has the stamp gets a monologue line, and
 * touching with no card gives the plain touch reaction.
 */
using UniRx.Async;
using UnityEngine;

public class StampStand : TouchObjBase
{
	public int mStampIdx;
	[SerializeField, Child("Stamp")]
	SpriteRenderer mStamp;

	public override bool CanTouchWhenHold()
	{
		if (Player.Instance.IsHoldObj<StampCard>())
			return true;
		return base.CanTouchWhenHold();
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanStamp())
			return LockOnType.Combination;
		return base.GetLockOnType();
	}
	bool IsCanStamp()
	{
		// Both checks are needed: the card must be held, and mStampIdx must not be collected yet.
		return Player.Instance.IsHoldObj<StampCard>() && !Player.Instance.GetHoldObj<StampCard>().IsCollectStamp(mStampIdx);
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanStamp())
			return base.GetLockOnActionTips();
		return eActionTips.Stamp;
	}

	public override void DoTouchAction()
	{
		if (IsCanStamp())
		{
			CollectStampImpl().Forget();
		}
		else if (Player.Instance.IsHoldObj<StampCard>())
		{
			GameScene.Instance.Monologue.PlayTextByKey("Monologue/Museum", "StampStand_Collected");
		}
		else
		{
			NoCollectReaction();
		}
	}

	async UniTask CollectStampImpl()
	{
		// スタンプを押印するアニメーション…！
		var anim = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.swingdown);
		// The stand's stamp sprite is hidden during the swing and shown again 0.3 seconds after
		// the animation ends.
		mStamp.gameObject.SetActive(false);
		await KuuTime.Wait(0.2f);
		AudioManager.gi().Play2dSe(SeList.open, 1f, 1.0f);
		await anim;
		await KuuTime.Wait(0.3f);
		mStamp.gameObject.SetActive(true);
		Player.Instance.StartIdle();

		Player.Instance.GetHoldObj<StampCard>().CollectStamp(mStampIdx);
		// With mStampIdx 0 the caption key becomes Stamp_Get2F, and index 1 gives Stamp_Get3F.
		ShowTouchCaption($"Stamp_Get{mStampIdx + 2}F");
	}
}
