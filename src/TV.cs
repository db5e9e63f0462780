/*
 * TV that cycles through three animator channel states on each toggle and can copy its index to a
 * second TV. Before the moon demo has played, touching does nothing beyond the collect reaction
 * unless the player holds the remote. With the remote, it plays an action, switches the channel,
 * runs the moon demo, activates the gate switch and clears the progress. Init marks the demo as
 * played when that progress is already done.
 */
using UniRx.Async;
using UnityEngine;

public class TV : TouchCollectObjBase, ITalkHost
{
	[SerializeField, Me]
	Animator mAnim;

	// 適当に3チャンネルある前提っぽく作ってみよ
	int[] mChannels = {10, 30, 21 };
	/// <summary>
	/// This is an index into mChannels, not the channel value sent to the animator.
	/// </summary>
	int mChannelIdx;
	bool mIsEnable = true;

	public NovelViewType ViewType { get { return NovelViewType.Balloon; } }

	public SceneDemo mMoonDemo;
	[Restrict(typeof(ISwitch))]
	public CacheBehaviour mMoonOpenGate;
	[EnumString(typeof(StageProgress))]
	public string mMoonClearedProgress;

	public TV mSyncTv;

	/// <summary>
	/// ステージスタート時呼んでください
	/// </summary>
	public void Init()
	{
		if (mMoonDemo != null && GameScene.Instance.IsDoneProgress(mMoonClearedProgress))
		{
			mMoonDemo.KillAndFlagPlayed();
		}
	}

	public bool mIsDrawDebugChannel;

	private void OnEnable()
	{
		OnChangeChannel();
	}

	public override bool CanTouchWhenHold()
	{
		if (Player.Instance.IsHoldObj<TvRemocon>())
			return true;
		return base.CanTouchWhenHold();
	}

	protected override LockOnType GetLockOnType()
	{
		if (IsCanCombination())
			return LockOnType.Combination;
		return base.GetLockOnType();
	}
	bool IsCanCombination()
	{
		return Player.Instance.IsHoldObj<TvRemocon>();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (!IsCanCombination())
			return base.GetLockOnActionTips();
		return eActionTips.Touch;
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();
		// A null mMoonDemo counts as already played, so the TV toggles normally.
		if (mMoonDemo != null && !mMoonDemo.IsPlayed())
		{
			// 月読む前はアクションもダメ
			if (Player.Instance.IsHoldObj<TvRemocon>())
			{
				ToggleAndClearAtMoon().Forget();
			}
		}
		else
		{
			Player.Instance.PlayAnimAction();
			Toggle();
		}
	}

	async UniTask ToggleAndClearAtMoon()
	{
		// リモコン使って点けてみたら月が映ってました
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.actionitem);
		Toggle();
		Player.Instance.StartIdle();
		await mMoonDemo.StartDemo(NovelViewType.Balloon);
		// mMoonOpenGate is cast to ISwitch here, as the Restrict attribute on the field expects.
		await (mMoonOpenGate as ISwitch).ActivateAsync();
		GameScene.Instance.ClearProgress(mMoonClearedProgress);
	}

	void Toggle()
	{
		if (mIsEnable)
		{
			// Example: index 2 wraps as (2 + 1) mod 3 to 0. The synced TV gets only the index, and
			// its animator is not refreshed until its own OnChangeChannel runs.
			mChannelIdx = KuuMath.Mod(mChannelIdx + 1, mChannels.Length);
			if (mSyncTv)
			{
				mSyncTv.SyncChannelIdx(mChannelIdx);
			}
		}
		AudioManager.gi().Play2dSe(SeList.tv_switch, 1f, 1.0f);
		OnChangeChannel();
	}

	public void SyncChannelIdx(int idx)
	{
		mChannelIdx = idx;
	}

	void OnChangeChannel()
	{
		// While disabled, the TV shows mChannels[0] (10) but keeps its index. Toggling then still
		// plays the sound without advancing.
		mAnim.SetInteger("BaseState", mIsEnable ? mChannels[mChannelIdx] : mChannels[0]);
	}

	public void ApplyEnable(bool is_enable)
	{
		mIsEnable = is_enable;
		OnChangeChannel();
	}

	Vector3 ITalkHost.GetTalkRoot()
	{
		// Talk balloons are anchored 50 units above the TV's position.
		return this.transform.position + Vector3.up * 50f;
	}
}
