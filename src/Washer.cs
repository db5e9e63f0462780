/*
 * Runs a washing machine that opens, gives out its clothes one per touch, and closes again. The
 * clothes are gathered from child objects when the cache is built. The remaining count picks which
 * door or laundry sprite shows.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Washer : TouchObjBase
{
	private bool mIsOpen;
	[SerializeField] [Child("WasherDoor")] private SpriteRenderer mDoor;
	[SerializeField] [Child("WasherDoorOpen")] private SpriteRenderer mDoorOpen;
	[SerializeField] [Child("WashedClothesInLaundry")] private SpriteRenderer mClothesInLaundry;
	[SerializeField] private Clothing[] mClothingsAll;
	private List<Clothing> mClothings;

	public Sprite[] mDoorSprites;
	public Sprite[] mClothesInLaundrySprites;
	
	public int[] mSpriteChangeClothNum;


	public override bool InitCache()
	{
		base.InitCache();

		List<Clothing> clothings = new List<Clothing>();
		KuuTrans.RecursiveProcess(transform, trans =>
		{
			if(trans.TryGetComponent(out Clothing clothing))
			{
				clothings.Add(clothing);
			}
		});
		// Gathering at cache time overwrites whatever was serialized, so every Clothing below this
		// washer counts as part of its full set.
		mClothingsAll = clothings.ToArray();

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		mClothings = new List<Clothing>(mClothingsAll);
		AppendLockOnSprites(mDoor, mDoorOpen, mClothesInLaundry);
	}

	private void ApplyDoorClothSprite()
	{
		// The remaining-clothes count is compared against the thresholds to choose one index,
		// which then indexes both sprite arrays, so each array needs an entry for every index this
		// can return.
		int select_spr_num = mSpriteChangeClothNum.LastIndexOf(mSpriteChangeClothNum.Length, threshold => mClothings.Count >= threshold);

		if(mIsOpen)
		{
			KuuGo.Deactivate(mDoor);
			KuuGo.Activate(mDoorOpen);
			mClothesInLaundry.sprite = mClothesInLaundrySprites[select_spr_num];
			mClothesInLaundry.gameObject.SetActive(true);
		}
		else
		{
			KuuGo.Deactivate(mDoorOpen, mClothesInLaundry);
			KuuGo.Activate(mDoor);
			mDoor.sprite = mDoorSprites[select_spr_num];
		}
	}

	public override void DoTouchAction()
	{
		// Touches cycle through three cases: open a closed door, take the last remaining piece of
		// clothing while any are left, then close the empty washer.
		if(!mIsOpen)
		{
			NoCollectReaction();
			Player.Instance.PlayAnimAction();
			AudioManager.gi().Play2dSe(SeList.washer_door_open, 1.0f, 1.0f);
			mIsOpen = true;
			ApplyDoorClothSprite();
		}
		else if(mClothings.Count > 0)
		{
			Clothing clothing = mClothings[mClothings.Count - 1];
			Player.Instance.HoldObj(clothing);
			mClothings.RemoveAt(mClothings.Count - 1);
			Player.Instance.PlayAnimAction();
			ApplyDoorClothSprite();
		}
		else
		{
			NoCollectReaction();
			Player.Instance.PlayAnimAction();
			AudioManager.gi().Play2dSe(SeList.washer_door_close, 1.0f, 1.0f);
			mIsOpen = false;
			ApplyDoorClothSprite();
		}
	}

	public bool IsAllClothingIn()
	{
		// The list only shrinks in this class, so this holds only until the first piece is taken
		// out.
		return mClothings.Count == mClothingsAll.Length;
	}

	public bool IsContainClothing()
	{
		return mClothings.Count > 0;
	}

	public bool IsAllClothingsFoldAndPutIn()
	{
		return mClothingsAll.All(x => x.IsFoldAndPutIn());
	}
}
