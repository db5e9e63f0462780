/*
 * A destination, either trash or keep, that stores baggage pieces as a stack. Holding a piece
 * makes the lock-on a combination with a keep or dispose tip. Touching then stores the piece
 * hidden under this object, unless mCapacity is positive and already reached. With empty hands,
 * the last stored piece is handed back. ContainItem lets the box check where a given piece ended
 * up.
 */
using Constant;
using System.Collections.Generic;
using UnityEngine;

public class MovingBaggageDst : TouchObjBase
{
	public bool mIsTrash;

	private List<MovingBaggage> mBaggages = new List<MovingBaggage>();

	/// <summary>
	/// Zero or negative means no limit.
	/// </summary>
	public int mCapacity = -1;

	public override bool CanTouchWhenHold()
	{
		if (Player.Instance.IsHoldObj<MovingBaggage>())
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
		return Player.Instance.IsHoldObj<MovingBaggage>();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanPutIn())
		{
			return base.GetLockOnActionTips();
		}
		if (!mIsTrash)
		{
			return eActionTips.KeepBaggage;
		}
		return eActionTips.DisposeBaggage;
	}

	public int GetBaggagesNum()
	{
		return mBaggages.Count;
	}

	public override void DoTouchAction()
	{
		if (Player.Instance.IsHoldObj<MovingBaggage>())
		{
			// For example, a capacity of 2 with 2 pieces stored shows the full caption; a capacity
			// of -1 never does.
			if (mCapacity > 0 && mBaggages.Count >= mCapacity)
			{
				ShowTouchCaption("MovingBaggageDst_CapacityFull");
				return;
			}
			PlaySeUse();
			Player.Instance.PlayAnimActionFront();
			MovingBaggage movingBaggage = Player.Instance.StealHoldObj<MovingBaggage>();
			movingBaggage.gameObject.SetActive(value: false);
			movingBaggage.transform.parent = base.transform;
			mBaggages.Add(movingBaggage);
		}
		else if (mBaggages.Count > 0 && !Player.Instance.IsHoldAny())
		{
			PlaySeUse();
			Player.Instance.PlayAnimActionFront();
			MovingBaggage lastBaggage = mBaggages[mBaggages.Count - 1];
			lastBaggage.gameObject.SetActive(value: true);
			Player.Instance.HoldObj(lastBaggage);
			mBaggages.RemoveAt(mBaggages.Count - 1);
		}
		else
		{
			NoCollectReaction();
		}
	}

	public bool ContainItem(MovingBaggage last_item)
	{
		return mBaggages.Contains(last_item);
	}

	public void DisableUse()
	{
		DisableCollider();
	}

	private void PlaySeUse()
	{
		SeList seName = (mIsTrash ? SeList.MovingBaggageBox_dispose : SeList.MovingBaggageBox_put);
		AudioManager.gi().Play2dSe(seName);
	}
}
