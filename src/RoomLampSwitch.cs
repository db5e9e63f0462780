/*
 * A switch that lights lamp sets in turn: each touch opens the next set in mToggleLampSetArray,
 * and the touch after the last set closes them all. Opening it as a gate lights every lamp and
 * adds the after-open sets to the cycle. DisableUse blocks lock-on until EnableUse is called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UniRx.Async;
using Constant;
using CharaEventDic;

[System.Serializable]
public class LampSet {
    public Lamp[] mLamps;
}

public class RoomLampSwitch : TouchObjBase, IGate, IUseStartDemo
{
	/// <summary>
	/// -1 means no set has been lit since the last reset.
	/// </summary>
	int mToggleIdx = -1;

	public List<LampSet> mToggleLampSetArray;

    public List<LampSet> mToggleLampSetAfterOpen;

	bool mIsOpen = false;
    private bool mIsEnableUse = true;

    public override bool CanLockOn()
    {
        if (mIsEnableUse == false) {
            return false;
        }

        return base.CanLockOn();
    }

	public override bool CanTouchWhenHold()
	{
		return true;
	}

    public void DisableUse()
    {
        mIsEnableUse = false;
    }

    public void EnableUse()
    {
        mIsEnableUse = true;
    }

    public void Init()
    {
		needLamp = false;
		foreach (var lampset in mToggleLampSetArray) {
			foreach (var lamp in lampset.mLamps) {
				lamp.CloseNoReaction();
			}
		}
		foreach (var lampset in mToggleLampSetAfterOpen) {
			foreach (var lamp in lampset.mLamps) {
				lamp.CloseNoReaction();
			}
		}
    }

	public override void DoTouchAction()
	{
		Player.Instance.PlayAnimAction();
		AudioManager.gi().Play2dSe(SeList.Se_SimpleClick001, 1f, 1f);

		mToggleIdx++;
		// With three sets, touches raise the index to 0, 1 and 2, lighting each set in turn while
		// earlier sets stay lit. The fourth touch makes it 3, which equals the count, so it resets
		// to -1 and closes everything.
		if (mToggleIdx >= mToggleLampSetArray.Count)
		{
			mToggleIdx = -1;

			foreach (var lampset in mToggleLampSetArray) {
				foreach (var lamp in lampset.mLamps) {
					lamp.CloseNoReaction();
				}
			}

			return;
		}

		foreach (var lamp in mToggleLampSetArray[mToggleIdx].mLamps)
		{
			lamp.OpenNoReaction();
		}
	}

	public bool IsOpen()
	{
		return mIsOpen;
	}

	// IUseStartDemo
	public async UniTask Open()
	{
		foreach (var lampset in mToggleLampSetArray) {
			foreach (var lamp in lampset.mLamps) {
				lamp.OpenNoReaction();
			}
		}
		// OpenNoReaction has already opened the after-open lamps. Each of those sets is then
		// passed to GateController.ActivateAsync in order, and each one is awaited before the
		// next.
		OpenNoReaction();

		foreach (var lampset in mToggleLampSetAfterOpen) {
			await GateController.ActivateAsync(this, false, lampset.mLamps);
		}
	}

	public void OpenNoReaction()
	{
		Debug.Log($"RoomLampSwitch OpenNoReaction");

		// 後で開けられるライトのセットを合わせる
		mToggleLampSetArray.AddRange(mToggleLampSetAfterOpen);

		foreach (var lampset in mToggleLampSetArray) {
			foreach (var lamp in lampset.mLamps) {
				lamp.OpenNoReaction();
			}
		}
		mIsOpen = true;
	}

	public void CloseNoReaction()
	{
		// Only clears the flag; any lit lamps stay lit.
		mIsOpen = false;
	}

	public Object GetContext()
	{
		return this;
	}

}
