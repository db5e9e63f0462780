/*
 * Bin that can be touched while holding. If the player holds an empty toilet paper roll or a tea
 * pack, the touch takes the item, hides it and plays the bin sound; for the roll it also tries an
 * achievement. Holding anything else shows a caption, and an empty hand calls NoCollectReaction.
 * Tossable items also switch lock-on to a combination with a Toss tip.
 */
using UnityEngine;

public class GarbageBox : TouchObjBase
{
	public override bool CanTouchWhenHold()
	{
		return true;
	}

	protected override LockOnType GetLockOnType()
	{
		if(CanToss())
		{
			return LockOnType.Combination;
		}
		return base.GetLockOnType();
	}

	private bool CanToss()
	{
		return Player.Instance.IsHoldObj<ToiletPaperEmpty>() ||
			Player.Instance.IsHoldObj<TeaPack>();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if(CanToss())
		{
			return eActionTips.Toss;
		}
		return base.GetLockOnActionTips();
	}

	public override void DoTouchAction()
	{
		if(CanToss())
		{
			var tossedObj = Player.Instance.StealHoldObj();
            tossedObj.gameObject.SetActive(false);
			Player.Instance.PlayAnimAction();
			AudioManager.gi().Play2dSe(SeList.GarbageCan);

			if (tossedObj is ToiletPaperEmpty)
			{
				GlobalReference.gi().TryUnlockAchievement(eAchievement.TossToilet);
			}
		}
		else
		{
			if(Player.Instance.IsHoldAny())
			{
				ShowTouchCaption("GarbageBox_DontDiscard");
			}
			else
			{
				NoCollectReaction();
			}
		}
    }
}
