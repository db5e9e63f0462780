/*
 * Holder that starts empty and takes one ToiletPaper. When the player holds one, it locks on as a
 * combination and a touch runs FillToiletPaper. Otherwise a touch shows the empty or filled
 * caption.
 */
using UniRx.Async;
using UnityEngine;

public class ToiletPaperHolder : TouchObjBase
{
	[SerializeField, Child("ToiletPaperHolder_Back")]
	SpriteRenderer mSpBack;
	[SerializeField, Child("DummyEmpty")]
	SpriteRenderer mSpEmpty;
	[SerializeField, Child("DummyPaper1")]
	SpriteRenderer mSpPaper1;
	[SerializeField, Child("DummyPaper2")]
	SpriteRenderer mSpPaper2;
	[SerializeField, Child("ToiletPaperEmpty")]
	HoldableObject mToiletPaperEmpty;

	bool mIsEmpty = true;

	public override bool CanTouchWhenHold()
	{
		// This is the same test as IsCanCombination, so a filled holder can't be touched while
		// holding anything.
		return mIsEmpty && Player.Instance.IsHoldObj<ToiletPaper>();
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanCombination())
			return LockOnType.Combination;
		return base.GetLockOnType();
	}
	bool IsCanCombination()
	{
		return mIsEmpty && Player.Instance.IsHoldObj<ToiletPaper>();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanCombination())
			return base.GetLockOnActionTips();
		return eActionTips.Assemble;
	}

	public override void DoTouchAction()
	{
		if (mIsEmpty)
		{
			if (Player.Instance.IsHoldObj<ToiletPaper>())
			{
				FillToiletPaper().Forget();
			}
			else
			{
				ShowTouchCaption("ToiletPaperHolder_Empty");
			}
		}
		else
		{
			ShowTouchCaption("ToiletPaperHolder_Fill");
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// All four holder sprites join the lock-on highlight.
		AppendLockOnSprites(mSpBack, mSpEmpty, mSpPaper1, mSpPaper2);
	}

	public bool IsPaperEmpty()
	{
		return mIsEmpty;
	}

	async UniTask FillToiletPaper()
	{
		NoCollectReaction();

		// アニメさせて手持ちをフラグ付きで削除
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);

		Player.Instance.StartIdle();
		// The held paper is not destroyed: it is reparented under the holder and deactivated.
		Component held_paper = Player.Instance.StealHoldObj();
		held_paper.transform.parent = transform;
		held_paper.gameObject.SetActive(false);

		// 前背景切り替える
		mSpPaper2.gameObject.SetActive(true);
		// The second paper dummy is shown and the empty one hidden, so the holder now looks
		// filled.
		mSpEmpty.gameObject.SetActive(false);

		// 手持ちする
		mToiletPaperEmpty.gameObject.SetActive(true);
		// The player is left holding the child mToiletPaperEmpty in place of the paper, and only
		// then does the holder stop counting as empty.
		Player.Instance.HoldObj(mToiletPaperEmpty);
		mIsEmpty = false;
	}
}
