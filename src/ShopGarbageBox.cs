/*
 * Lets the player toss the held juice into the bin, but only once mMustClearGhost reports cleared.
 * Tossing hides the juice, removes it from the player's hands and unlocks an achievement.
 * Otherwise a touch only collects and reacts.
 */
using UnityEngine;
using UniRx.Async;
using Constant;

public class ShopGarbageBox : TouchCollectObjBase
{
	public HoldableObject mJuice;
	public Ghost mMustClearGhost;

	protected override LockOnType GetLockOnType()
	{
		if (CanToss())
		{
			return LockOnType.Combination;
		}

		return base.GetLockOnType();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (CanToss() == false)
		{
			return eActionTips.Touch;
		}

		return eActionTips.Toss;
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();

		if (CanToss())
		{
			mJuice.gameObject.SetActive(false);
			Player.Instance.UnHoldObj(mJuice);
			Player.Instance.PlayAnimAction();

			AudioManager.gi().Play2dSe("trashPlastic", 1f, 1f);

			GlobalReference.gi().TryUnlockAchievement(eAchievement.TossJuice);
		}
	}

	public bool CanToss()
	{
		// These three conditions switch the lock-on type, the tip between Touch and Toss, and
		// whether a touch tosses.
		return mJuice != null && Player.Instance.IsHoldObj(mJuice) && mMustClearGhost.IsCleared();
	}

    public override bool CanTouchWhenHold()
    {
        return true;
    }
}
