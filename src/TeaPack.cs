/*
 * Tea pack that can be dropped into a held Cup. While the player holds a Cup with no tea pack in
 * it, lock-on becomes a combination with a PutIn tip.
 */
using UnityEngine;

public class TeaPack : HoldableObject
{
	protected override LockOnType GetLockOnType()
	{
		if (Player.Instance.IsHoldObj<Cup>() && !Player.Instance.GetHoldObj<Cup>().IsTeaPackIn())
			return LockOnType.Combination;

		return base.GetLockOnType();
	}

	bool IsCanPutInTeaPack()
	{
		return Player.Instance.IsHoldObj<Cup>() && !Player.Instance.GetHoldObj<Cup>().IsTeaPackIn();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if( !IsCanPutInTeaPack() )
			return base.GetLockOnActionTips();

		return eActionTips.PutIn;
	}

	public bool TryPutInTeaPack()
	{
		if (Player.Instance.IsHoldObj<Cup>())
		{
			var cup = Player.Instance.GetHoldObj<Cup>();
			if (!cup.IsTeaPackIn())
			{
				Player.Instance.PlayAnimAction();

				AudioManager.gi().Play2dSe(SeList.simmings);
				cup.PutInTeaPack();
				// The pack is deactivated, not destroyed, once it is in the cup.
				gameObject.SetActive( false );
				return true;
			}
		}

		// Nothing happened, so the held item's own action may run.
		return false;
	}
}
