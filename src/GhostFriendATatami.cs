/*
 * Ghost that guards a fusuma. If the player touches it while it is idle and the fusuma is open, a
 * task shows an effect and has the ghost close the fusuma, then returns to idle once both the
 * closing and a one-second wait finish. If the player stands near it with the fusuma open while it
 * can act, it is cleared instead.
 */
using UniRx.Async;
using KuuStandard.Sm.Structures;
using UnityEngine;

public class GhostFriendATatami : GhostFriendABase, IUseTriggerEnter2DDelegate, IUseSm
{
	public Fusuma mFusuma;

	[SerializeField, Me]
	private SmKeeperObj mSm;

	public override void Init()
	{
		base.Init();
		Sm.Set(this, ExeIdle);
	}

	public void ReceiveTriggerEnter2D(GameObject go, Collider2D collision)
	{
		//プレイヤーが当たってかつふすまが開いていたら
		if (!IsCleared() && IsVisible() && Sm.IsState(this, ExeIdle) && mFusuma.IsOpen() && Player.Instance.IsMyCollider(collision))
		{
			Sm.SetTask(this, TaskCloseFusuma());
		}
	}

	void Update()
	{
		Sm.Update(this);
	}

	void ExeIdle()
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
		if (mFusuma.IsOpen() && GhostUtil.CalcIsPlayerNear(this))
		{
			Clear().Forget();
		}
		else
		{
			CtrlSelfTalk();
		}
	}

	private async UniTask TaskCloseFusuma()
	{
		TryFindThisGhost();
		EffectManager.gi().Shot(EffectList.Symbol_ae, mFusuma.GetFusumaClosePos());
		await UniTask.WhenAll(
			mFusuma.CloseByGhost(),
			KuuTime.Wait(1)
		);
		Sm.Set(this, ExeIdle);
	}
	public SmKeeper GetSmKeeper()
	{
		return mSm.Get;
	}
}
