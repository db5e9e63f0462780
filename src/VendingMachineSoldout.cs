using UniRx.Async;

/// <summary>
/// Touching yields one coin at most; once the coin is handed out, later touches only give the
/// no-collect reaction.
/// </summary>
public class VendingMachineSoldout : TouchCollectObjBase
{
	public HoldableObject mCoin;

	public void Init()
	{
		// Once the juice stage is cleared, the coin counts as already taken, so the machine starts
		// empty.
		if(SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgressEnum(StageProgress.Seaside_ClearWantJuice))
		{
			mCoin = null;
		}
	}

	public override bool CanTouchWhenHold()
	{
		return mCoin == null || !Player.Instance.IsHoldAny();
	}

	public override bool InitCache()
	{
		base.InitCache();

		if(mCoin != null)
		{
			mCoin.gameObject.SetActive(false);
		}
		
		return true;
	}

	public override void DoTouchAction()
	{
		// The coin can only be given to empty hands; otherwise the touch falls through to the
		// plain reaction.
		if(mCoin != null && !Player.Instance.IsHoldAny())
		{
			GetCoin().Forget();
		}
		else
		{
			NoCollectReaction();
		}
	}

	private async UniTask GetCoin()
	{
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
		CollectAndReaction();
		Player.Instance.StartIdle();
		
		mCoin.gameObject.SetActive(true);
		Player.Instance.HoldObj(mCoin);
		// Clearing the reference makes later touches take the no-collect branch and lets touches
		// while holding through.
		mCoin = null;
		AudioManager.gi().Play2dSe("coin", 1.0f, 1.0f);
	}
}
