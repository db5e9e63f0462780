/// <summary>
/// Water tank that can be touched while the player holds or grabs something, does no lamp, and just
/// collects.
/// </summary>
public class WaterTank : TouchCollectObjBase
{
	protected override void Awake()
	{
		base.Awake();
		needLamp = false;
	}

	public override bool CanTouchWhenHold()
	{
		return true;
	}

	public override bool CanTouchWhenGrab()
	{
		return true;
	}

	protected override LockOnType GetLockOnType()
	{
		return base.GetLockOnType();
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();
	}
}
