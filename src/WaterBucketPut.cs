/*
 * Serves as a touch target that plain touches collect normally. While the player holds a Fireworks
 * whose IsFireOrDead is true, a touch instead takes that fireworks from the player, hides it and
 * shows the bucket's own fireworks child. The same check switches the lock-on type and action tip
 * to a toss.
 */
using UnityEngine;

public class WaterBucketPut : TouchCollectObjBase
{
	[SerializeField] [Child("Fireworks")] private Transform mPutFireworks;
	private bool mIsPutFireworks;

	protected override LockOnType GetLockOnType()
	{
		if(CanToss())
		{
			return LockOnType.Combination;
		}
		else
		{
			return base.GetLockOnType();
		}
	}

	public override eActionTips GetLockOnActionTips()
	{
		if(!CanToss())
		{
			return eActionTips.Touch;
		}
		else
		{
			return eActionTips.Toss;
		}
	}

	public override bool CanTouchWhenHold()
	{
		return CanToss();
	}

	/// <summary>
	/// Every toss-related answer in this class comes from here: the held object must be a Fireworks
	/// and it must report IsFireOrDead.
	/// </summary>
	private bool CanToss()
	{
		if(!Player.Instance.IsHoldObj<Fireworks>())
		{
			return false;
		}
		
		Fireworks fireworks = Player.Instance.GetHoldObj<Fireworks>();
		return fireworks.IsFireOrDead();
	}

	protected override void Awake()
	{
		base.Awake();
	}

	public override void DoTouchAction()
	{
		if (!CanToss())
		{
			CollectAndReaction();
		}
		else
		{
			CollectAndReactionNoMessage();
			Fireworks fireworks = Player.Instance.StealHoldObj<Fireworks>();
			fireworks.OnPutBucket();
			fireworks.gameObject.SetActive(false);
			mPutFireworks.gameObject.SetActive(true);
			mIsPutFireworks = true;
		}
	}

	/// <summary>
	/// Sets the put state directly without a touch, which lets the scene start with fireworks
	/// already in the bucket.
	/// </summary>
	public void InitAsPutFireworks()
	{
		mPutFireworks.gameObject.SetActive(true);
		mIsPutFireworks = true;
	}

	public bool IsPutFireworks()
	{
		return mIsPutFireworks;
	}
}
