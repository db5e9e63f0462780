/*
 * Tap that either fills a held Cup or just runs water. While the player holds a Cup that is not
 * full, lock-on becomes a combination with a Pour tip, and touching runs a demo that shows water
 * and fills the cup. Otherwise touching plays the player's action animation and shows the water.
 * Both paths bind the player and release it at the end.
 */
using System;
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

public class KitchenWaterTap : TouchObjBase, IUseStartDemo
{
	[SerializeField, Child("KichinWaterTap_Water", true )]
	Transform mWater = null;

	public override bool CanTouchWhenHold()
	{
		return Player.Instance.IsHoldObj<Cup>() && !Player.Instance.GetHoldObj<Cup>().IsWaterFull();
	}

	protected override LockOnType GetLockOnType()
	{
		if( IsCanPour() )
			return LockOnType.Combination;
		return base.GetLockOnType();
	}

	bool IsCanPour()
	{
		return Player.Instance.IsHoldObj<Cup>() && !Player.Instance.GetHoldObj<Cup>().IsWaterFull();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if( !IsCanPour() )
			return base.GetLockOnActionTips();

		return eActionTips.Pour;
	}

	public override void DoTouchAction()
	{
		NoCollectReaction();

		if (Player.Instance.IsHoldObj<Cup>()&&!Player.Instance.GetHoldObj<Cup>().IsWaterFull())
			DrainWaterToCup().Forget();
		else
			DrainWater().Forget();
	}

	async UniTask DrainWater()
	{
		var pl_action = Player.Instance.StartBindWithOnetimeAnim( PlayerAction.action );

		// The two-second timer starts before the animation is awaited, so both run at once and the
		// water stays on until the later of the two ends.
		var wait_water = KuuTime.Wait( 2f );
		mWater.gameObject.SetActive( true );

		AudioManager.gi().Play2dSe(SeList.mechanic06);

		await pl_action;
		Player.Instance.PlayBindAction( PlayerAction.idle );

		await wait_water;
		mWater.gameObject.SetActive( false );

		Player.Instance.EndBind();
	}

	async UniTask DrainWaterToCup()
	{
		var pl_action = Player.Instance.StartBindWithOnetimeAnim( PlayerAction.action );
		var wait_water = KuuTime.Wait( 2f );
		// Both waits start before the demo begins, so time spent starting the demo counts toward
		// them.
		await GameScene.Instance.StartDemo( this, true );

		mWater.gameObject.SetActive(true);
		AudioManager.gi().Play2dSe(SeList.malewater);

		await pl_action;
		await wait_water;

		Player.Instance.PlayBindAction(PlayerAction.idle);
		mWater.gameObject.SetActive(false);
		// The cup is filled after the water is hidden and before the demo ends; the extra second
		// afterwards keeps the player bound a little longer.
		Player.Instance.GetHoldObj<Cup>().FullWater();

		await GameScene.Instance.EndDemo( this );
		await KuuTime.Wait( 1f );
		Player.Instance.EndBind();
	}

	public UnityEngine.Object GetContext()
	{
		return this;
	}
}
