/*
 * Ghost cleared by water: a shower head touching it while the bath cover is open marks it wet, and
 * the next actionable frame with the cover still open clears it.
 */
using UniRx.Async;
using UnityEngine;

public class GhostFriendABathroom : GhostFriendABase
{
	private bool mIsWet;
	public BathCover mBathCover = default;

	private void OnTriggerStay2D(Collider2D collision)
	{
		if (IsExistAndNotCleared() && IsVisible() &&
			GameScene.Instance.IsPlayable() && !mBathCover.IsCovered() && !mIsWet && 
			collision.transform.parent && collision.transform.parent.GetComponent<ShowerHead>())
		{
			mIsWet = true;
		}
	}

	void Update()
	{
		CtrlNoiseAlpha();
		CtrlAlpha();
		if (!IsExistAndNotCleared())
		{
			return;
		}
		CtrlVisibleWithLamp();
		if (!IsCanAction())
		{
			return;
		}
		if (mIsWet && !mBathCover.IsCovered())
		{
			Clear().Forget();
		}
		CtrlSelfTalk();
	}
}
