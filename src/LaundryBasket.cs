/*
 * A basket that stores Clothing the player puts in and hands it back last in, first out. It locks
 * on only while the player holds or grabs something, and offers a put-in combination only for
 * Clothing. Each change of contents picks the basket sprite from item-count thresholds and
 * restarts the tween over the basket and the stored items. SteelContainHoldables empties it at
 * once and gives the items to the caller.
 */
using Constant;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class LaundryBasket : TouchObjBase
{
	[SerializeField]
	[Me(true)]
	private SpriteRenderer mSprite;

	public Sprite[] mBasketSprites;

	/// <summary>
	/// Item-count thresholds paired by index with mBasketSprites; the index found in
	/// ApplyBasketSprite selects the sprite.
	/// </summary>
	public int[] mSpriteChangeClothNum;

	[SerializeField]
	[Brother("Handle", true)]
	private SpriteRenderer mHandle;

	private List<HoldableObject> mContainHoldables = new List<HoldableObject>();

	protected override void Awake()
	{
		InitTween(mHandle, mSprite);
	}

	public override bool CanLockOn()
	{
		if ((Player.Instance.IsHoldAny() || Player.Instance.IsGrabAny()) && base.CanLockOn())
		{
			return true;
		}
		return false;
	}

	public override bool CanTouchWhenHold()
	{
		if (Player.Instance.IsHoldObj<Clothing>())
		{
			return true;
		}
		return false;
	}

	private void ApplyBasketSprite()
	{
		// The predicate matches every threshold the current item count has reached, and
		// LastIndexOf picks from these the index of the sprite to show.
		int spriteIndex = KuuArray.LastIndexOf(mSpriteChangeClothNum, mSpriteChangeClothNum.Length, (int threshold) => mContainHoldables.Count >= threshold);
		mSprite.sprite = mBasketSprites[spriteIndex];
	}

	protected override LockOnType GetLockOnType()
	{
		if (Player.Instance.IsHoldObj<Clothing>())
		{
			return LockOnType.Combination;
		}
		return base.GetLockOnType();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!Player.Instance.IsHoldObj<Clothing>())
		{
			return base.GetLockOnActionTips();
		}
		return eActionTips.PutIn;
	}

	public override void DoTouchAction()
	{
		DoTouchActionImpl().Forget();
	}

	private async UniTask DoTouchActionImpl()
	{
		if (Player.Instance.IsHoldObj<Clothing>())
		{
			// The player is bound for the put-down animation first, so the item is taken only
			// after it ends.
			await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.unholditem);
			Player.Instance.EndBind();
			HoldableObject holdableObject = Player.Instance.StealHoldObj();
			mContainHoldables.Add(holdableObject);
			// Each stored item sits 4 units higher and 0.01 nearer in z than the one before; the
			// third sits at (0, 12, 0.47).
			holdableObject.OnStock(base.transform, new Vector3(0f, 4f * mContainHoldables.Count, 0.5f + -0.01f * mContainHoldables.Count));
			// Stored items are hidden, so only the basket sprite shows how full it is.
			holdableObject.gameObject.SetActive(value: false);
			NoCollectReaction();
			ApplyBasketSprite();
			RefleshTween();
		}
		else if (mContainHoldables.Count > 0)
		{
			// Takes the most recently added item, reactivates it and hands it to the player.
			HoldableObject lastHoldable = mContainHoldables[mContainHoldables.Count - 1];
			lastHoldable.gameObject.SetActive(value: true);
			mContainHoldables.RemoveAt(mContainHoldables.Count - 1);
			Player.Instance.HoldObj(lastHoldable);
			ApplyBasketSprite();
			RefleshTween();
		}
		else
		{
			ShowTouchCaption("LaundryBasket_Empty");
		}
	}

	private void RefleshTween()
	{
		List<Renderer> renderers = new List<Renderer>();
		renderers.Add(mRenderer);
		foreach (HoldableObject holdable in mContainHoldables)
		{
			renderers.Add(holdable.GetRenderer());
		}
		ResetTween(renderers.ToArray());
	}

	public bool IsEmpty()
	{
		return mContainHoldables.Count <= 0;
	}

	public List<HoldableObject> SteelContainHoldables()
	{
		// Copies the list before clearing it, so the caller keeps the items while the basket
		// becomes empty.
		List<HoldableObject> result = new List<HoldableObject>(mContainHoldables);
		mContainHoldables.Clear();
		ApplyBasketSprite();
		RefleshTween();
		return result;
	}
}
