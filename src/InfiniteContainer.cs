/*
 * Hands the player a fresh copy of a prefab on every touch, so the source never runs out. Each
 * copy gets a sort-order offset that differs from the previous copy's and is tracked in a list.
 * Once more than three copies exist, the oldest one is faded out and dropped from tracking.
 */
using Constant;
using System.Collections.Generic;
using UnityEngine;

public class InfiniteContainer : TouchCollectObjBase
{
	public GameObject mHoldablePrefab;
	public bool mIsCollect = true;

	private int mLastOrderOffset;

	/// <summary>
	/// Copies handed out, oldest first; trimmed back to cLimitNum entries after each touch.
	/// </summary>
	private List<HoldableObject> mTakenHoldables = new List<HoldableObject>();

	public string mTouchSe;

	public ActionObjBase mHideCoverObj;

	private const int cLimitNum = 3;

	public override bool CanLockOn()
	{
		if (mHideCoverObj != null && ActorUtil.CalcIsHideByCover(mCollider, mHideCoverObj))
		{
			return false;
		}
		return base.CanLockOn();
	}

	public override bool IsValidCollect()
	{
		return mIsCollect;
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();
		GameObject spawnedObject = Object.Instantiate(mHoldablePrefab, base.transform);
		spawnedObject.name = mHoldablePrefab.name;
		HoldableObject holdableObject = KuuComp.Get<HoldableObject>(this, spawnedObject.transform);
		holdableObject.gameObject.SetActive(value: true);
		int orderOffset = mLastOrderOffset;
		// Makes up to 1000 integer draws in -6..-1 (the max of Random.Range is exclusive) to find
		// an offset other than the last one, so neighbouring copies don't share a sort order. For
		// example, if the last offset was -3, a draw of -3 is retried and a draw of -5 is kept.
		for (int i = 0; i < 1000; i++)
		{
			orderOffset = Random.Range(-6, 0);
			if (orderOffset != mLastOrderOffset)
			{
				break;
			}
		}
		mLastOrderOffset = orderOffset;
		holdableObject.SetOrderOffset(orderOffset);
		Player.Instance.HoldObj(holdableObject);
		mTakenHoldables.Add(holdableObject);
		if (!string.IsNullOrEmpty(mTouchSe))
		{
			AudioManager.gi().Play2dSe(mTouchSe);
		}
		// With a limit of 3, the fourth copy makes the count 4, so the first copy fades and is
		// removed, leaving three.
		if (mTakenHoldables.Count > cLimitNum)
		{
			mTakenHoldables[0].HideFade();
			mTakenHoldables.RemoveAt(0);
		}
	}
}
