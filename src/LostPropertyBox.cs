/*
 * A box holding one object that the player can take out and put back. The isFill flag tracks
 * whether the object is inside. Taking it activates the object and hands it over; returning it
 * hides it and reparents it to the box. The box locks on only when it is full or when the player
 * holds that object while the box is empty, and the second case also gives a put-in combination.
 */
using Constant;
using UnityEngine;

public class LostPropertyBox : TouchObjBase
{
	public HoldableObject mHoldable;

	private bool isFill = true;

	/// <summary>
	/// The stored object starts hidden because the box begins full.
	/// </summary>
	public override bool InitCache()
	{
		base.InitCache();
		if (mHoldable != null)
		{
			mHoldable.gameObject.SetActive(value: false);
		}
		return true;
	}

	public override bool CanLockOn()
	{
		if (!base.CanLockOn())
		{
			return false;
		}
		return IsCanPutIn() || isFill;
	}

	public override bool CanTouchWhenHold()
	{
		if (IsCanPutIn())
		{
			return true;
		}
		return base.CanTouchWhenHold();
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanPutIn())
		{
			return LockOnType.Combination;
		}
		return base.GetLockOnType();
	}

	private bool IsCanPutIn()
	{
		if (Player.Instance.IsHoldObj(mHoldable))
		{
			return !isFill;
		}
		return false;
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanPutIn())
		{
			return base.GetLockOnActionTips();
		}
		return eActionTips.PutIn;
	}

	public override void DoTouchAction()
	{
		if (isFill)
		{
			PlaySeTouch();
			Player.Instance.PlayAnimAction();
			mHoldable.gameObject.SetActive(value: true);
			Player.Instance.HoldObj(mHoldable);
			isFill = false;
			ResetTween(mRenderer);
		}
		else if (Player.Instance.IsHoldObj(mHoldable))
		{
			PlaySeTouch();
			Player.Instance.PlayAnimAction();
			Player.Instance.UnHoldObj(mHoldable);
			mHoldable.gameObject.SetActive(value: false);
			// Reparenting keeps the hidden object under the box once the player lets go of it.
			mHoldable.transform.parent = base.transform;
			isFill = true;
		}
		else
		{
			NoCollectReaction();
		}
	}
}
