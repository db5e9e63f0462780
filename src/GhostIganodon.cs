/*
 * Ghost cleared when its wanted item is put in a place area. If it is already cleared at load, it
 * sets the needle down at the ghost's height and puts the wanted item straight into the area. Its
 * self-talk objects to anything else put there, other than the needle, before falling back to the
 * base talk.
 */
using UniRx.Async;
using KuuStandard.Sm.Structures;
using UnityEngine;

public class GhostIganodon : Ghost
{
	public HoldableObject mWantItem;
	public PlaceArea mItemPutPlaceArea;
	public HoldableObject mStegosaurus_Needle; // 針
	public TextAsset mTalkPutWeired; // プレイヤーがあり得ないもの置いたら

	public override void Init()
	{
		base.Init();

		// 既にクリア済み状態
		if (mIsCleared)
		{
			// The needle keeps its own x but takes the ghost's y and z.
			mStegosaurus_Needle.OnUnHold(transform.parent, new Vector3(mStegosaurus_Needle.transform.position.x, transform.position.y, transform.position.z), gameObject.layer, true);
			mItemPutPlaceArea.OnTakeObject();
			mItemPutPlaceArea.PutObject(mWantItem);

			return;
		}
	}

	protected override void Update()
	{
		base.Update();
		if (!IsCanAction())
		{
			return;
		}

		if (mItemPutPlaceArea.IsPutObj(mWantItem))
		{
			Clear().Forget();
		}
	}

	protected override void TryStartSelfTalk()
	{
		// 話して一秒以内なら話さない
		if (IsSoonFromLastTalk())
		{
			return;
		}

		if (!GhostUtil.CalcIsPlayerNear(this))
		{
			return;
		}

		if (mItemPutPlaceArea.IsPutAny() && !mItemPutPlaceArea.IsPutObj(mWantItem) && !mItemPutPlaceArea.IsPutObj(mStegosaurus_Needle))
		{
			if (StartTalk(mTalkPutWeired))
			{
				GlobalReference.gi().TryUnlockAchievement(eAchievement.Dinosaur2_Get_Reaction);
			}
			return;
		}

		base.TryStartSelfTalk();
	}
}
