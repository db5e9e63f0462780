/*
 * Drives a guided sequence as a fixed list of steps, where per-frame Exe states alternate with
 * async demo tasks. NextSm advances an index into that list and hands the next node to the state
 * machine. The play steps watch for one player action each (approaching, holding and filling the
 * bucket, stopping near the candle after UseOtto, lighting and placing fireworks) and then call
 * NextSm. Each demo task plays one scene demo and then calls NextSm itself. Init must run before
 * Update, since it fills the list and sets the first state; a ghost already cleared skips the list
 * and restores the finished layout instead.
 */
using UniRx.Async;
using KuuStandard.Sm.Structures;
using System.Collections.Generic;
using UnityEngine;

public class GhostFireworks : GhostBase, IUseSm
{
	public SceneDemo[] mSceneDemos;
	public WaterBucket mWaterBucket;
	public WaterBucketPut mWaterBucketPut;
	public DrinkingFountain mDrinkingFountain;
	public Candle mCandle;
	public Vector3 mGuideOffsetPlayerMove = default;
	public Vector3 mBucketPutDrinkGuideOffset = default;
	public Vector3 mDrinkUseGuideOffset = default;
	public Vector3 mBucketPutCandleGuideOffset = default;

	public InfiniteContainer mFireworksSet;

	[SerializeField, Me]
	private SmKeeperObj mSm;
	/// <summary>
	/// Index into mSmNodeList of the running node; it starts at 0, matching the ExeIdle node added
	/// first.
	/// </summary>
	private int mSmNodeItr;
	private List<SmNode> mSmNodeList = new List<SmNode>();
	private float mWaterBucketNearTime;
	private bool mFlagOttoUse;
	private Vector3 mPlayerStartPos;

	/// <summary>
	/// Set by the most recent Init, so gi() returns null until some GhostFireworks has initialised.
	/// </summary>
	private static GhostFireworks instance;
	public static GhostFireworks gi()
	{
		return instance;
	}

	public override void Init()
	{
		base.Init();
		instance = this;

		// When already cleared, the ghost jumps straight to the final state and shows the bucket
		// placed with fireworks, without building the step list.
		if (mIsCleared)
		{
			Sm.Set(this, ExeCleared);
			mWaterBucket.gameObject.SetActive(false);
			mWaterBucketPut.gameObject.SetActive(true);
			mFireworksSet.gameObject.SetActive(true);
			mWaterBucketPut.InitAsPutFireworks();
			return;
		}

		Show();
		Sm.Set(this, ExeIdle);
		mSmNodeItr = 0;

		// List order is the sequence order: index 0 must be ExeIdle because Sm.Set above already
		// starts there, and the list ends with ExeCleared.
		mSmNodeList.Add(SmNode.Exe(ExeIdle));

		mSmNodeList.Add(SmNode.Task(TaskDemo1));
		mSmNodeList.Add(SmNode.Exe(ExePlay1));
		mSmNodeList.Add(SmNode.Task(TaskDemo2));
		mSmNodeList.Add(SmNode.Exe(ExePlay2));
		mSmNodeList.Add(SmNode.Task(TaskDemo3));
		mSmNodeList.Add(SmNode.Exe(ExePlay3));
		mSmNodeList.Add(SmNode.Task(TaskDemo4));
		mSmNodeList.Add(SmNode.Exe(ExePlay4));
		mSmNodeList.Add(SmNode.Task(TaskDemo5));
		mSmNodeList.Add(SmNode.Exe(ExePlay5));
		mSmNodeList.Add(SmNode.Task(TaskDemo6));
		mSmNodeList.Add(SmNode.Exe(ExePlay6));
		mSmNodeList.Add(SmNode.Task(TaskDemo7));
		mSmNodeList.Add(SmNode.Exe(ExePlay7));
		mSmNodeList.Add(SmNode.Task(TaskDemo8));
		mSmNodeList.Add(SmNode.Exe(ExeCleared));
	}

	void Update()
	{
		// デモ中は実行しない
		if (!GameScene.Instance.IsPlayable())
		{
			return;
		}

		Sm.Update(this);
	}

	void NextSm()
	{
		// Stops stepping past the last node: with the 17 nodes built in Init the last index is 16,
		// so a call at 16 only logs an error.
		if (mSmNodeItr >= mSmNodeList.Count - 1)
		{
			Debug.LogError($"最後のノード({mSmNodeItr})なのに次に行こうとした");
			return;
		}

		// The index is advanced before the task is created, so when that task finishes and calls
		// NextSm itself, it moves on from its own node.
		var next_node = mSmNodeList[mSmNodeItr + 1];
		mSmNodeItr++;

		// 実行ステップなら
		if (next_node.mExe != null)
		{
			// A node holds either an exe or a task factory; the task is only created here, so each
			// demo starts only when its node is reached.
			Sm.Set(this, next_node.mExe);
		}
		else
		{
			Sm.SetTask(this, next_node.mTaskFunc());
		}
	}

	void ExeIdle()
	{
		if (Sm.IsFirstStep(this))
		{
			// The start position is recorded so the move guide hides once the player walks away
			// from where the sequence began.
			mPlayerStartPos = Player.Instance.transform.position;
			ActionGuideCtrl.gi().ShowGuide(Player.Instance, eActionTips.Move, mGuideOffsetPlayerMove);
		}
		if (!ActorUtil.CalcIsNear(Player.Instance, mPlayerStartPos))
		{
			ActionGuideCtrl.gi().HideGuide();
		}

		CtrlIdle();

		// Besides walking close, touching the ghost's trigger (OnTriggerEnterPlayer) also leaves
		// idle.
		if (IsCanAction() && GhostUtil.CalcIsPlayerNear(this))
		{
			NextSm();
		}
	}

	void ExePlay1()
	{
		if (Sm.IsFirstStep(this))
		{
			ActionGuideCtrl.gi().ShowGuide(mWaterBucket, eActionTips.Hold);
			mWaterBucketNearTime = 0f;

			TryFindThisGhost();
		}

		CtrlIdle();

		// 近づきすぎると持ったかのようにわざと移動する
		if (IsCanAction() && GhostUtil.CalcIsPlayerTooNear(mWaterBucket))
		{
			// Time accumulates only while the player is too near and is reset only on entering
			// this step, so separate stays add up, e.g. 1.5 s and later 1.0 s reach 2.5 s and
			// advance.
			mWaterBucketNearTime += KuuTime.Dt;
			if (mWaterBucketNearTime >= 2.5f)
			{
				NextSm();
				ActionGuideCtrl.gi().HideGuide();
			}
		}
	}

	void ExePlay2()
	{
		if (Sm.IsFirstStep(this))
		{
			ActionGuideCtrl.gi().ShowGuide(mWaterBucket, eActionTips.Hold);
		}

		CtrlIdle();

		// 持ってしまった
		if (IsCanAction() && Player.Instance.IsHoldObj(mWaterBucket))
		{
			NextSm();
			ActionGuideCtrl.gi().HideGuide();
		}
	}

	void ExePlay3()
	{
		CtrlIdle();
		// Until the bucket is full, the put-down guide at the fountain shows only while the bucket
		// is not placed correctly there.
		if (IsCanAction() && !mWaterBucket.IsWaterFull())
		{
			if (!mDrinkingFountain.IsBucketCorrectPut())
			{
				ActionGuideCtrl.gi().TryShowGuide(mDrinkingFountain, eActionTips.UnHold, mBucketPutDrinkGuideOffset);
			}
			else
			{
				ActionGuideCtrl.gi().HideGuide();
			}
		}

		if (IsCanAction() && mWaterBucket.IsWaterFull())
		{
			ActionGuideCtrl.gi().HideGuide();
			NextSm();
		}
	}

	void ExePlay4()
	{
		if (Sm.IsFirstStep(this))
		{
			// Clearing the flag on entry means only a UseOtto call made during this step counts.
			mFlagOttoUse = false;
		}

		CtrlIdle();

		ActionGuideCtrl.gi().TryShowGuide(mCandle, eActionTips.UnHold, mBucketPutCandleGuideOffset);

		if (IsCanAction() && Player.Instance.IsHoldObj(mWaterBucket))
		{
			// Advances when the idle player holds the bucket, UseOtto has been called and the
			// player is near the candle; stopping idle away from the candle consumes the flag, so
			// UseOtto must be called again.
			if (Player.Instance.IsIdle() && mFlagOttoUse)
			{
				// 近くで止まってしまう
				if (GhostUtil.CalcIsPlayerNear(mCandle))
				{
					ActionGuideCtrl.gi().HideGuide();
					NextSm();
				}
				else
				{
					mFlagOttoUse = false;
				}
			}
		}
	}

	void ExePlay5()
	{
		CtrlIdle();

		// 置いてしまった
		if (IsCanAction() && !Player.Instance.IsHoldAny() &&
			ActorUtil.CalcIsNear(mWaterBucket, mCandle))
		{
			// Placement counts once the player's hands are empty and the bucket rests near the
			// candle.
			NextSm();
		}
	}

	void ExePlay6()
	{
		CtrlIdle();

		// 持ってしまった
		if (IsCanAction() && Player.Instance.IsHoldObj<Fireworks>() && Player.Instance.GetHoldObj<Fireworks>().IsFire())
		{
			// The held object must be a Fireworks that is already lit.
			NextSm();
		}
	}

	void ExePlay7()
	{
		CtrlIdle();

		// 置いてしまった
		if (IsCanAction() && mWaterBucketPut.IsPutFireworks())
		{
			NextSm();
		}
	}

	void ExeCleared()
	{
		CtrlAlpha();
	}

	private async UniTask TaskDemo1()
	{
		await mSceneDemos[0].StartDemo(NovelViewType.Balloon);
		NextSm();
	}

	private async UniTask TaskDemo2()
	{
		await mSceneDemos[1].StartDemo(NovelViewType.Balloon);
		NextSm();
	}

	private async UniTask TaskDemo3()
	{
		await mSceneDemos[2].StartDemo(NovelViewType.Balloon);
		NextSm();
	}

	private async UniTask TaskDemo4()
	{
		await mSceneDemos[3].StartDemo(NovelViewType.Balloon);

		NextSm();
	}

	private async UniTask TaskDemo5()
	{
		await mSceneDemos[4].StartDemo(NovelViewType.Balloon);

		NextSm();
	}

	private async UniTask TaskDemo6()
	{
		// The carried bucket is swapped for the placed one before demo 6, so ExePlay7 checks
		// mWaterBucketPut for fireworks.
		mWaterBucket.gameObject.SetActive(false);
		mWaterBucketPut.gameObject.SetActive(true);

		await mSceneDemos[5].StartDemo(NovelViewType.Balloon);

		NextSm();
	}

	private async UniTask TaskDemo7()
	{
		await mSceneDemos[6].StartDemo(NovelViewType.Balloon);

		NextSm();
	}

	private async UniTask TaskDemo8()
	{
		// The final task clears the ghost and fades it out before stepping to ExeCleared, the last
		// node.
		await Clear();

		NextSm();
	}

	public override async UniTask Clear()
	{
		await base.Clear();
		await DisappearTs();
	}

	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}

	public override void OnTriggerEnterPlayer()
	{
		// プレイヤーが当たったら声掛けかどうか判定判別
		if (!IsCanAction())
		{
			return;
		}

		// Contact only advances from the idle step; in later steps it is ignored.
		if (Sm.IsState(this, ExeIdle))
		{
			NextSm();
		}
	}

	/// <summary>
	/// One entry of the step list; exactly one of the two delegates is set by the factories, and
	/// NextSm checks mExe first.
	/// </summary>
	struct SmNode
	{
		public SmExe mExe;
		public SmTaskFunc mTaskFunc;
		public static SmNode Exe(SmExe exe) { return new SmNode { mExe = exe }; }
		public static SmNode Task(SmTaskFunc task_func) { return new SmNode { mTaskFunc = task_func }; }
	}

	/// <summary>
	/// Sets the flag that ExePlay4 reads and clears.
	/// </summary>
	public void UseOtto()
	{
		mFlagOttoUse = true;
	}
}
