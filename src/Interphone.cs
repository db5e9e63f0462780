/*
 * Each press adds to the scene-wide InterphoneCounter. Every fifth press shows a special caption
 * and tries to unlock an achievement instead of the normal collect step. The action animation and
 * chime play on every press.
 */
using Constant;
using UnityEngine;

public class Interphone : TouchCollectObjBase
{
	public override void DoTouchAction()
	{
		InterphoneCounter interphoneCounter = InterphoneCounter.gi();
		bool isPushMany = false;
		if (interphoneCounter != null)
		{
			interphoneCounter.AddCount();
			if (interphoneCounter.IsPushMany())
			{
				isPushMany = true;
			}
		}
		if (isPushMany)
		{
			ShowTouchCaption("InterphoneMany");
			GlobalReference.gi().TryUnlockAchievement(eAchievement.INTERPHONE_MANY);
		}
		else
		{
			CollectAndNoReaction();
		}
		Player.Instance.PlayAnimAction();
		AudioManager.gi().Play2dSe(SeList.interphone, 1f, 1f);
	}
}
