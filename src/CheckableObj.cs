/*
 * Collectable object that can be touched even while holding or grabbing; each touch calls
 * CollectAndReaction.
 */
using UnityEngine;

public class CheckableObj : TouchCollectObjBase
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
        CollectAndReaction();
	}
}
