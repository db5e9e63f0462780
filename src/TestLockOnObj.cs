/*
 * Test object that can be touched while holding anything and uses no lamp. Touching runs the
 * collect-and-react step. mMoge is shown while locked on and hidden on lock off.
 */
using UnityEngine;

public class TestLockOnObj : TouchCollectObjBase
{
	public Transform mMoge;
	
	protected override void Awake()
	{
		base.Awake();
		needLamp = false;
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();
	}

	public override void LockOn()
	{
		base.LockOn();
		mMoge.gameObject.SetActive(true);
	}

	public override void LockOff()
	{
		base.LockOff();
		mMoge.gameObject.SetActive(false);
	}
}
