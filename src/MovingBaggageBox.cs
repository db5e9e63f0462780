/*
 * A puzzle box that hands out baggage pieces one at a time, each to be kept in a cardboard box or
 * thrown in a trash bag. Init either marks the puzzle solved from saved progress, leaving nothing
 * to hand out and disabling both destinations, or loads every piece and turns the player into a
 * ghost. Update watches the first piece: in the cardboard box it starts Clear, in the trash bag it
 * starts Dead. A new piece is handed out only when no piece is in the player's hands.
 */
using Constant;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class MovingBaggageBox : TouchObjBase, IRiddle, IUseStartDemo
{
	[SerializeField]
	private MovingBaggage[] mBaggagesAll;

	private List<MovingBaggage> mBaggages;

	public MovingBaggageDst mCardboardBox;

	public MovingBaggageDst mTrashBag;

	[EnumString(typeof(StageProgress))]
	public string mClearProgress;

	public SceneDemo mLastItemDemo;

	public SceneDemo mClearDemo;

	[Restrict(typeof(ISwitch))]
	public CacheBehaviour mOpenGate;

	public SceneDemo mDeadDemo;

	public HouseABed mBed;

	public ActionObjBase[] mDeadDisableObjs;

	public Collider2D mDeadBlockCollider;

	private bool mIsCleared;

	private bool mIsDead;

	public void Init()
	{
		if (SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearProgress))
		{
			mClearDemo.KillAndFlagPlayed();
			mBaggages = new List<MovingBaggage>();
			mCardboardBox.DisableUse();
			mTrashBag.DisableUse();
		}
		else
		{
			mBaggages = new List<MovingBaggage>(mBaggagesAll);
			Player.Instance.ChangeSkinToGhost();
		}
	}

	public override bool InitCache()
	{
		base.InitCache();
		mBaggagesAll = KuuComp.FindAllInDescendants<MovingBaggage>(this);
		return true;
	}

	protected override void Update()
	{
		base.Update();
		if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
		{
			return;
		}
		// Only the first piece found in InitCache decides between clearing and dying.
		MovingBaggage movingBaggage = mBaggagesAll[0];
		if (!mIsCleared && mCardboardBox.ContainItem(movingBaggage))
		{
			Clear().Forget();
		}
		else if (!mIsDead && mTrashBag.ContainItem(movingBaggage))
		{
			Dead().Forget();
		}
	}

	public override void DoTouchAction()
	{
		if (mBaggages.Count > 0)
		{
			// Pieces left, kept and trashed add up to the total only when none is held; with 5 in
			// total, 3 left, 1 kept and 0 trashed, one piece is still in hand and a caption shows
			// instead.
			if (mBaggages.Count + mCardboardBox.GetBaggagesNum() + mTrashBag.GetBaggagesNum() == mBaggagesAll.Length)
			{
				GetBaggage().Forget();
			}
			else
			{
				ShowTouchCaption("MovingBaggageBox_MustTrashOrPut");
			}
		}
		else
		{
			ShowTouchCaption("MovingBaggageBox_Empty");
		}
	}

	public bool IsCleared()
	{
		return mIsCleared;
	}

	/// <summary>
	/// The flag is set first, so Update does not start Clear again while the demo and gate run.
	/// </summary>
	public async UniTask Clear()
	{
		mIsCleared = true;
		await mClearDemo.StartDemo(NovelViewType.Balloon);
		SingletonMonoBehaviour<GameScene>.Instance.ClearProgress(mClearProgress);
		await (mOpenGate as ISwitch).ActivateAsync();
		mCardboardBox.DisableUse();
		mTrashBag.DisableUse();
	}

	public void ClearDebug()
	{
		Clear().Forget();
	}

	/// <summary>
	/// After the demo, enables the bed, slows the player's walk, disables the listed objects and
	/// activates a blocking collider.
	/// </summary>
	private async UniTask Dead()
	{
		await mDeadDemo.StartDemo(NovelViewType.Balloon);
		mBed.EnableUse();
		Player.Instance.EnableDeadingWalkSlow();
		foreach (ActionObjBase actionObjBase in mDeadDisableObjs)
		{
			actionObjBase.enabled = false;
		}
		mDeadBlockCollider.gameObject.SetActive(value: true);
		mIsDead = true;
	}

	public Object GetContext()
	{
		return this;
	}

	private async UniTask GetBaggage()
	{
		// The action animation finishes before the piece appears in the player's hands.
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
		MovingBaggage movingBaggage = mBaggages[mBaggages.Count - 1];
		movingBaggage.gameObject.SetActive(value: true);
		Player.Instance.StartIdle();
		Player.Instance.HoldObj(movingBaggage);
		mBaggages.RemoveAt(mBaggages.Count - 1);
		// Taking the last piece starts a demo without waiting for it.
		if (mBaggages.Count == 0)
		{
			mLastItemDemo.StartDemo(NovelViewType.Balloon).Forget();
		}
	}
}
