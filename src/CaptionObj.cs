/*
 * Touchable object that stays touchable while the player holds or grabs something, and each touch
 * only calls NoCollectReaction.
 */
using UnityEngine;

public class CaptionObj : TouchObjBase
{
	protected override void Awake()
	{
		base.Awake();
	}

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
		NoCollectReaction();
	}
}
