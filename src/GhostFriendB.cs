/*
 * Ghost cleared when the player near it holds a cup that is full, hot and has a tea pack in it;
 * its self-talk first reacts to other cup states, then falls back to cycling the default texts.
 */
using UniRx.Async;
using UnityEngine;

public class GhostFriendB : GhostBase
{
	public string mInitialAnim = default;
	public TextAsset mTalk_CupColdTea = default;
	public TextAsset mTalk_CupHotWater = default;
	public TextAsset mTalk_CupColdWater = default;
	public TextAsset mTalk_CupOnlyTeaPack = default;
	public TextAsset mTalk_CupEmpty = default;
	public TextAsset[] mSelfTalkDefalts;
	protected int mSelfTalkDefaultIdx;

	void OnEnable()
	{
		if (mAnim && !string.IsNullOrEmpty(mInitialAnim))
		{
			mAnim.Play(mInitialAnim);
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

		// Only the full, hot, tea-pack combination clears; any other cup state falls through to
		// self-talk.
		if (GhostUtil.CalcIsPlayerNear(this) && Player.Instance.IsHoldObj<Cup>())
		{
			var cup = Player.Instance.GetHoldObj<Cup>();
			if (cup.IsTeaPackIn() && cup.IsHot() && cup.IsWaterFull())
			{
				Clear().Forget();
				return;
			}
		}

		CtrlSelfTalk();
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

		// Checked in order; a full hot cup with a tea pack matches none of these checks and falls
		// through to the default texts.
		if (Player.Instance.IsHoldObj<Cup>())
		{
			var cup = Player.Instance.GetHoldObj<Cup>();
			if (cup.IsTeaPackIn() && !cup.IsHot() && cup.IsWaterFull())
			{
				// This returns whether or not StartTalk succeeds, so a refused cup line still
				// skips the default texts this frame.
				StartTalk(mTalk_CupColdTea);
				return;
			}
			if (!cup.IsTeaPackIn() && cup.IsHot() && cup.IsWaterFull())
			{
				StartTalk(mTalk_CupHotWater);
				return;
			}
			if (!cup.IsTeaPackIn() && !cup.IsHot() && cup.IsWaterFull())
			{
				StartTalk(mTalk_CupColdWater);
				return;
			}
			// A cup that is not full but holds a tea pack matches here, whether hot or not.
			if (cup.IsTeaPackIn() && !cup.IsWaterFull())
			{
				StartTalk(mTalk_CupOnlyTeaPack);
				return;
			}
			if (!cup.IsTeaPackIn() && !cup.IsWaterFull())
			{
				StartTalk(mTalk_CupEmpty);
				return;
			}
		}

		if ((mSelfTalkDefalts == null) || (mSelfTalkDefalts.Length == 0))
		{
			return;
		}

		// The index advances only when a talk starts and wraps via KuuMath.Mod, e.g. with 3 texts
		// index 2 goes back to 0.
		if (StartTalk(mSelfTalkDefalts[mSelfTalkDefaultIdx]))
		{
			// トークしたら次のトークに行く
			mSelfTalkDefaultIdx = KuuMath.Mod((mSelfTalkDefaultIdx + 1), mSelfTalkDefalts.Length);
		}
	}
}
