/*
 * Fountain that shows a water stream for 2 seconds on each touch and fills the water bucket when
 * the bucket rests under the stream. The stream's hit box is centred on the water transform
 * shifted by mWaterOffsetX, with size mWaterHitSize. IsBucketCorrectPut tests the unheld bucket
 * against this box, TryAlignBucketX snaps an x onto its centre, and OnDrawGizmos draws it in blue.
 * When pouring is possible, lock-on becomes a combination with a Pour tip.
 */
using System;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DrinkingFountain : TouchCollectObjBase,IUseStartDemo
{
	[SerializeField]
	[Child("Water", true)]
	private Transform mWater;

	public Vector3 mWaterHitSize;
	public float mWaterOffsetX;

	public WaterBucket mWaterBucket;

	protected override LockOnType GetLockOnType()
	{
		if(IsCanPour())
		{
			return LockOnType.Combination;
		}
		return base.GetLockOnType();
	}
	
	private bool IsCanPour()
	{
		return !mWaterBucket.IsWaterFull() && IsBucketCorrectPut();
	}

	public override eActionTips GetLockOnActionTips()
	{
		if (IsCanPour())
		{
			return eActionTips.Pour;
		}
		return base.GetLockOnActionTips();
	}

	public override void DoTouchAction()
	{
        CollectAndReaction();
		if (IsCanPour())
		{
			DrainWaterToBucket().Forget();
		}
		else
		{
			DrainWater().Forget();
		} 
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(mWater.transform.position + new Vector3(mWaterOffsetX,0.0f,0.0f), mWaterHitSize);
	}

	private async UniTask DrainWater()
	{
		UniTask task_action = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.actionfront);
        // The player animation and the 2-second timer start together and both are awaited, so the
        // stream lasts as long as the longer of the two.
        UniTask wait_water = KuuTime.Wait(2.0f);
        mWater.gameObject.SetActive(true);
        AudioManager.gi().Play2dSe("startWater");
        await task_action;
        Player.Instance.PlayBindAction(PlayerAction.idle);
		await wait_water;
        mWater.gameObject.SetActive(false);
        Player.Instance.EndBind();
    }

	private async UniTask DrainWaterToBucket()
	{
        UniTask task_action = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.actionfront);
        UniTask wait_water = KuuTime.Wait(2.0f);
        // Unlike DrainWater, this wraps the stream in the scene demo and fills the bucket only
        // after the water turns off. The player bind ends 1 second after the demo ends.
        await GameScene.Instance.StartDemo(this);
        mWater.gameObject.SetActive(true);
        AudioManager.gi().Play2dSe("startWater");
        await task_action;
        Player.Instance.PlayBindAction(PlayerAction.idle);
        await wait_water;
        mWater.gameObject.SetActive(false);
        mWaterBucket.FullWater();
        ActionGuideCtrl.gi().HideGuide();
        await GameScene.Instance.EndDemo(this);
        await KuuTime.Wait(1.0f);
        Player.Instance.EndBind();
    }

    public UnityEngine.Object GetContext()
	{
		return this;
	}

	public bool IsBucketCorrectPut()
	{
        return !mWaterBucket.IsHolded() &&
            KuuVec.IsInBoxXy(mWaterBucket.transform.position, mWater.transform.position + new Vector3(mWaterOffsetX, 0, 0), mWaterHitSize * 0.5f);
	}

	public float TryAlignBucketX(float x)
	{
		// With water at x 10, offset 1 and hit width 4, the centre is 11, and an x that
		// KuuMath.IsNear judges within 2 of it returns 11. Any other x is returned unchanged.
		if(KuuMath.IsNear(x, mWater.transform.position.x + mWaterOffsetX, mWaterHitSize.x * 0.5f))
		{
			return mWater.transform.position.x + mWaterOffsetX;
		}
		return x;
	}
}
