/*
 * Train seat that acts as a gate. Touching it hides the seat and starts the ghost girl's clear
 * routine without waiting. It also switches every listed area's BGM to mAfterStopBgm. Init gives
 * the same hidden state and BGM when mClearedProgress is already done. Open and close only toggle
 * the GameObject and complete at once.
 */
using UniRx.Async;
using UnityEngine;

public class Station_TrainSeat : TouchObjBase, IUseStartDemo, IGate
{
	public Ghost mGhostGirl;
	[EnumString(typeof(StageProgress))]
	public string mClearedProgress;
	public StageArea[] mChangeBgmAreas;
	[EnumString(typeof(BgmList))]
	public string mAfterStopBgm;

	protected override void Awake()
	{
		base.Awake();
		needLamp = false;
	}

	/// <summary>
	/// ゴースト女子込みクリア済みならインスタンスを削除する前提で良い
	/// </summary>
	public void Init()
	{
		if (GameScene.Instance.IsDoneProgress(mClearedProgress))
		{
			this.gameObject.SetActive(false);
			this.ApplyAfterStopBgm();
		}
	}

	void ApplyAfterStopBgm()
	{
		// Every area gets the same BGM name, and an empty array changes nothing.
		for (int i = 0; i < mChangeBgmAreas.Length; i++)
		{
			mChangeBgmAreas[i].ChangeAreaBgm(mAfterStopBgm);
		}
	}

	public override void DoTouchAction()
	{
		CloseNoReaction();
		mGhostGirl.Clear().Forget();
		this.ApplyAfterStopBgm();
	}

	#region IUseStartDemo
	public UnityEngine.Object GetContext()
	{
		return this;
	}
	#endregion

	#region IGate
	/// <summary>
	/// 開いていますか。
	/// </summary>
	public bool IsOpen()
	{
		// This uses activeInHierarchy, so an inactive parent also makes the gate report closed.
		return gameObject.activeInHierarchy;
	}

	public UniTask Open()
	{
		OpenNoReaction();
		return UniTask.CompletedTask;
	}

	public void OpenNoReaction()
	{
		gameObject.SetActive(true);
	}

	public UniTask Close()
	{
		CloseNoReaction();
		return UniTask.CompletedTask;
	}

	public void CloseNoReaction()
	{
		gameObject.SetActive(false);
	}
	#endregion
}
