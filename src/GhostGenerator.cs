/*
 * Ghost that works through a series of generators. In idle it waits for the current generator to
 * reach its max, then plays that stage's demo and walks to the next stand anchor, where the index
 * advances. Reaching max on the last generator clears it. Generators can request self-talk, which
 * lets it speak even without the player near; held reaction items take priority over the
 * per-generator texts.
 */
using UniRx.Async;
using UnityEngine;

[System.Serializable]
public class GeneratorTalkArray
{
	public TextAsset[] talks;
}

public class GhostGenerator : Ghost, IUseSm
{
	public GeneratorBase[] mGenerators;
	public SceneDemo[] mMileDemos;
	public Transform[] mStandAnchors;
	/// <summary>
	/// Indexed by mGeneratorIdx, like mGenerators, mMileDemos and mStandAnchors.
	/// </summary>
	public GeneratorTalkArray[] mGeneratorTalks;

	[Me, SerializeField]
	private SmKeeperObj mSm;
	private int mGeneratorIdx;
	private bool mSelfTalkRequestByGenerator;

	public override void Init()
	{
		base.Init();
		if (mIsCleared)
		{
			Sm.Set(this, ExeCleared);
			return;
		}
		Sm.Set(this, ExeIdle);
	}
	protected override void Update()
	{
		// デモ中は実行しない
		if (!GameScene.Instance.IsPlayable())
		{
			return;
		}
		Sm.Update(this);
	}
	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}
	void ExeIdle()
	{
		if (Sm.IsFirstStep(this))
		{
			// 左向いて
			((ICharacterActor)this).LookDir(false);

			((ICharacterActor)this).PlayActionIdle();
		}

		base.Update();

		if (mGenerators[mGeneratorIdx].IsGeneratorMax())
		{
			// 次の階層に行ける
			if (mGeneratorIdx == mGenerators.Length - 1)
			{
				Clear().Forget();
				Sm.Set(this, ExeCleared);
			}
			else
			{
				// For a non-final generator it plays the stage demo and then walks; the index
				// advances only on arrival.
				Sm.SetTask(this, TaskMileClear());
			}
		}
	}

	private async UniTask TaskMileClear()
	{
		await mMileDemos[mGeneratorIdx].StartDemo(NovelViewType.Balloon);

		Sm.Set(this, ExeWalk);
	}

	void ExeWalk()
	{
		if (!IsExistAndNotCleared())
		{
			return;
		}

		var dest_trans = mStandAnchors[mGeneratorIdx];
		CtrlWalkToPos(dest_trans);

		// 目的地に着いたらリセットして始める
		if (KuuVec.IsNearX(transform.position, dest_trans.position, 0.0001f))
		{
			// Arrival uses an x-only tolerance of 0.0001; self-talk restarts from the first text
			// of the new generator.
			Sm.Set(this, ExeIdle);
			mGeneratorIdx++;
			mSelfTalkDefaultIdx = 0;
		}
	}

	void ExeCleared()
	{
		base.Update();
	}

	public void RequestSelfTalk()
	{
		// ゲームプレイ中かつ、アイドルで、依頼済みでなく、会話中でないなら
		if (GameScene.Instance.IsPlayable() && Sm.IsState(this, ExeIdle) && !mSelfTalkRequestByGenerator &&
			!IsCurrentSelfTalking())
		{
			mSelfTalkRequestByGenerator = true;
		}
	}

	public void CancelRequestSelfTalk()
	{
		// Withdraws a pending request; otherwise the flag is cleared only when a talk starts.
		mSelfTalkRequestByGenerator = false;
	}

	protected override void TryStartSelfTalk()
	{
		// 話して一秒以内なら話さない
		if (IsSoonFromLastTalk())
		{
			return;
		}

		// 自分から話すか、会話依頼を経て話す
		if (!GhostUtil.CalcIsPlayerNear(this) && !mSelfTalkRequestByGenerator)
		{
			return;
		}

		// テキストがなければ終わり
		if ((mGeneratorTalks == null) || (mGeneratorTalks.Length == 0))
		{
			return;
		}

		// アイドル状態なら
		if (Sm.IsState(this, ExeIdle))
		{
			// ギミックリアクションがあり
			// 喋ったら
			for (int i = 0; i < mReactionItems.Length; i++)
			{
				// Reaction items are checked in order, and the first one held wins.
				if (Player.Instance.IsHoldObj(mReactionItems[i]))
				{
					// リアクション話す
					if (StartTalk(mReactionSelfTalks[i]))
					{
						mSelfTalkRequestByGenerator = false;
					}

					// The achievement attempt runs whether or not the reaction talk started.
					TryUnlockReactionAchievement(i);

					return;
				}
			}

			// 喋ったら
			if (StartTalk(mGeneratorTalks[mGeneratorIdx].talks[mSelfTalkDefaultIdx]))
			{
				// Texts cycle within the current generator's list, e.g. with 3 texts index 2 wraps
				// to 0.
				mSelfTalkRequestByGenerator = false;

				mSelfTalkDefaultIdx = KuuMath.Mod((mSelfTalkDefaultIdx + 1), mGeneratorTalks[mGeneratorIdx].talks.Length);
			}
		}
	}
}
