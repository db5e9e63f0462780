/*
 * Vending machine that trades mCoin for mJuice once. While mJuice is still set and the player
 * holds mCoin, it locks on as a combination with the buy tip, and a touch runs GetJuice. Any other
 * touch gives the plain collect reaction.
 */
using UnityEngine;
using UniRx.Async;

public class VendingMachine : TouchCollectObjBase
{
	public HoldableObject mCoin;
	public HoldableObject mJuice;

	public override bool CanTouchWhenHold()
	{
		return mJuice != null && Player.Instance.IsHoldObj(mCoin);
	}

	public override void DoTouchAction()
	{
		if (mJuice != null && Player.Instance.IsHoldObj(mCoin))
		{
			GetJuice().Forget();
		}
		else
		{
			CollectAndReaction();
		}
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanBuy())
			return LockOnType.Combination;
		return base.GetLockOnType();
	}
	bool IsCanBuy()
	{
		return mJuice != null && Player.Instance.IsHoldObj(mCoin);
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanBuy())
			return base.GetLockOnActionTips();
		return eActionTips.Buy;
	}

	async UniTask GetJuice()
	{
		AudioManager.gi().Play2dSe("vendingMachine", 1f, 1.0f);
		// アクションを再生しつつコインを落として
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
		// The collect step and idle run only after the action animation.
		CollectAndNoReaction();
		Player.Instance.StartIdle();
		// The coin is taken from the player and deactivated.
		Player.Instance.StealHoldObj().gameObject.SetActive(false);

		// ジュースを入手
		mJuice.gameObject.SetActive(true);
		// mJuice is then set to null, so every later coin check fails and touches fall back to
		// CollectAndReaction.
		Player.Instance.HoldObj(mJuice);
		// おしまい！ジュースを明け渡す
		this.mJuice = null;
	}
}
