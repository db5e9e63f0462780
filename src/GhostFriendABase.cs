/*
 * Shared base for the A-friend ghosts: plays a configured start animation on enable and, when the
 * player is near, cycles through the default self-talk texts in order, wrapping back to the first.
 */
using UnityEngine;

public abstract class GhostFriendABase : GhostBase
{
	public string mInitialAnim = default;
	public TextAsset[] mSelfTalkDefalts;
	protected int mSelfTalkDefaultIdx;

	void OnEnable()
	{
		if (mAnim && !string.IsNullOrEmpty(mInitialAnim))
		{
			mAnim.Play(mInitialAnim);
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

		if ((mSelfTalkDefalts == null) || (mSelfTalkDefalts.Length == 0))
		{
			return;
		}

		if (StartTalk(mSelfTalkDefalts[mSelfTalkDefaultIdx]))
		{
			// トークしたら次のトークに行く
			mSelfTalkDefaultIdx = KuuMath.Mod((mSelfTalkDefaultIdx + 1), mSelfTalkDefalts.Length);
		}
	}
}
