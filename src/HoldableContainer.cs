/*
 * Container that hides its item during cache setup and hands it to the player on the first touch.
 * Before the handover it plays an optional touch sound and waits for the player's action
 * animation. mHoldable is then cleared, so later touches only call CollectAndReaction.
 */
using UniRx.Async;
using UnityEngine;

public class HoldableContainer : TouchCollectObjBase
{
	public HoldableObject mHoldable;
    public string mTouchSe;

    public override bool InitCache()
    {
        base.InitCache();

        if(mHoldable != null)
        {
            mHoldable.gameObject.SetActive(false);
        }
        return true;
    }

    public override void DoTouchAction()
	{
		if(mHoldable != null)
		{
			GetHoldable().Forget();
        }
		else
		{
			CollectAndReaction();
        }
	}

	private async UniTask GetHoldable()
	{
        // A null or empty mTouchSe plays no sound.
        if (!string.IsNullOrEmpty(mTouchSe))
        {
            AudioManager.gi().Play2dSe(mTouchSe);
        }
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
		CollectAndNoReaction();
        Player.Instance.StartIdle();
		mHoldable.gameObject.SetActive(true);
		Player.Instance.HoldObj(mHoldable);
		mHoldable = null;
    }
}
