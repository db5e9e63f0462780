/*
 * Ghost whose self-talk picks, in order: a reaction line for the first held reaction item, a cup
 * line depending on whether the held cup is full, and then the default texts, cycled by
 * TryStartSelfTalkAndGoNext.
 */
using UnityEngine;

public class GhostGirlHouse : Ghost
{
	public TextAsset mTalkCupEmpty = default;
	public TextAsset mTalkCupTea = default;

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

		//ギミックリアクションがあり
		for (int i = 0; i < mReactionItems.Length; i++)
		{
			if (Player.Instance.IsHoldObj(mReactionItems[i]))
			{
				//喋ったら
				if (StartTalk(mReactionSelfTalks[i]))
				{
					// The achievement is tried only when the reaction talk actually starts.
					TryUnlockReactionAchievement(i);
				}

				return;
			}
		}

		if (Player.Instance.IsHoldObj<Cup>())
		{
			var cup = Player.Instance.GetHoldObj<Cup>();
			if (!cup.IsWaterFull() && StartTalk(mTalkCupEmpty))
			{
				return;
			}
			if (cup.IsWaterFull() && StartTalk(mTalkCupTea))
			{
				return;
			}
		}


		// テキストがなければ終わり
		TryStartSelfTalkAndGoNext(mSelfTalkDefalts, ref mSelfTalkDefaultIdx);
	}
}
