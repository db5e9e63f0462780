/*
 * Can be touched even while holding or grabbing. If the held object is a Cup not yet full of
 * water, the touch gives a tea reaction, a caption and an achievement attempt in place of the
 * usual collect reaction.
 */
using Constant;
using UnityEngine;

public class Kettle : TouchCollectObjBase
{
	public override bool CanTouchWhenHold()
	{
		return true;
	}

	public override bool CanTouchWhenGrab()
	{
		return true;
	}

	public override void DoTouchAction()
	{
		bool isTeaReaction = false;
		if (Player.Instance.IsHoldObj<Cup>() && !Player.Instance.GetHoldObj<Cup>().IsWaterFull())
		{
			OnlyReaction();
			Player.Instance.PlayAnimAction();
			ShowTouchCaption("TeaWithKettle");
			GlobalReference.gi().TryUnlockAchievement(eAchievement.TEA_WITH_KETTLE);
			isTeaReaction = true;
		}
		if (!isTeaReaction)
		{
			CollectAndReaction();
		}
	}
}
