/*
 * A pile of clothing on the floor that StartPut builds from a list of items. The pile shrinks as
 * the player takes items back one at a time, last added first. Holding Clothing adds that item to
 * the pile instead. The pile object destroys itself when its last item is taken. The pile's sprite
 * follows item-count thresholds.
 */
using Constant;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class LaundryClothPile : TouchObjBase
{
	[SerializeField]
	[Me(true)]
	private SpriteRenderer mSprite;

	public Sprite[] mPileSprites;

	public int[] mSpriteChangeClothNum;

	private List<HoldableObject> mContainHoldables = new List<HoldableObject>();

	private void ApplySprite()
	{
		int spriteIndex = KuuArray.LastIndexOf(mSpriteChangeClothNum, mSpriteChangeClothNum.Length, (int threshold) => mContainHoldables.Count >= threshold);
		mSprite.sprite = mPileSprites[spriteIndex];
	}

	public override void DoTouchAction()
	{
		DoTouchActionImpl().Forget();
	}

	private async UniTask DoTouchActionImpl()
	{
		if (Player.Instance.IsHoldObj<Clothing>())
		{
			await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.unholditem);
			// The item is taken only after the put-down animation finishes, and the bind is
			// released as the last step.
			HoldableObject holdableObject = Player.Instance.StealHoldObj();
			mContainHoldables.Add(holdableObject);
			// Stacks items the same way a basket does: each one 4 units higher and 0.01 nearer in
			// z than the one before.
			holdableObject.OnStock(base.transform, new Vector3(0f, 4f * mContainHoldables.Count, 0.5f + -0.01f * mContainHoldables.Count));
			holdableObject.gameObject.SetActive(value: false);
			NoCollectReaction();
			ApplySprite();
			RefleshTween();
			Player.Instance.EndBind();
			return;
		}
		if (mContainHoldables.Count > 0)
		{
			HoldableObject lastHoldable = mContainHoldables[mContainHoldables.Count - 1];
			lastHoldable.gameObject.SetActive(value: true);
			mContainHoldables.RemoveAt(mContainHoldables.Count - 1);
			Player.Instance.HoldObj(lastHoldable);
			// The pile removes itself once emptied; the hold animation and unbind that follow act
			// only on the player.
			if (mContainHoldables.Count <= 0)
			{
				Object.Destroy(base.gameObject);
				await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.holditem);
				Player.Instance.EndBind();
				return;
			}
			ApplySprite();
			await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.holditem);
			Player.Instance.EndBind();
			RefleshTween();
		}
		else
		{
			Debug.LogErrorFormat("Unreachable code");
		}
	}

	private void RefleshTween()
	{
		ResetTween(mRenderer);
	}

	/// <summary>
	/// Places the pile at the player's put-down spot under the current stage area, with unit scale
	/// and no rotation, then sets every item's stock position to the pile's origin.
	/// </summary>
	public void StartPut(List<HoldableObject> pile_clothings)
	{
		base.transform.position = Player.Instance.CalcObjUnholdPos();
		base.transform.parent = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.transform;
		base.transform.localScale = Vector3.one;
		base.transform.localRotation = Quaternion.identity;
		// The given list itself becomes the contents, so it is shared with the caller rather than
		// copied.
		mContainHoldables = pile_clothings;
		foreach (HoldableObject holdable in mContainHoldables)
		{
			holdable.OnStock(base.transform, Vector3.zero);
		}
		ApplySprite();
	}
}
