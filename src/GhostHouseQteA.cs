/*
 * Ghost in a house QTE that stays idle until StartChase switches its state machine to chasing,
 * which runs the child chase state each frame; EndChase returns it to idle. The state machine
 * updates only after the existence and action checks pass and self-talk has run.
 */
using KuuStandard.Sm.Structures;
using UnityEngine;

public class GhostHouseQteA : GhostBase, IUseSm
{
	[SerializeField, Me]
	private SmKeeperObj mSm;
	[SerializeField, Child("StateChase", true)]
	private GhostStateChase mStateChase;
	public HouseQte mHost;

	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}

	public override void Init()
	{
		base.Init();

		Sm.Set(this, ExeIdle);
	}

	public void StartChase()
	{
		Sm.Set(this, ExeChase);
	}

	public void EndChase()
	{
		CtrlIdle();
		Sm.Set(this, ExeIdle);
	}

	protected virtual void Update()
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

		CtrlSelfTalk();

		Sm.Update(this);
	}

	void ExeIdle()
	{
		// 何かする人じゃないので何もしない
	}

	void ExeChase()
	{
		mStateChase.MyUpdate();
	}
}
