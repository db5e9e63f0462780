/*
 * Switch that runs the collect-and-react step when touched, plays the player's action animation,
 * and toggles its target lamp with a switch sound. It can be locked on only while unlocked. That
 * state starts from mIsFirstUnlock and only Unlock sets it back to true.
 */
using UnityEngine;

public class Switcher : TouchCollectObjBase
{
	bool mIsUnlock = true;

	[SerializeField] Lamp targetLamp = null;
	[SerializeField] public bool mIsFirstUnlock = true;


	protected override void Awake()
	{
		base.Awake();
		mIsUnlock = mIsFirstUnlock;
	}

	public override bool CanLockOn()
	{
		return base.CanLockOn() && mIsUnlock;
	}

	public override void DoTouchAction()
	{
		// スイッチは基本的に収集物と遊ぶ
		CollectAndReaction();
		Player.Instance.PlayAnimAction();
		Toggle();
	}

	void Toggle()
	{
		AudioManager.gi().Play2dSe(SeList.hatudensouti_switch, 1f, 1.0f);
		targetLamp.Toggle();
	}

	public void Unlock()
	{
		mIsUnlock = true;
	}
}
