/*
 * Small platform the player can step onto. Each frame Update checks the player's horizontal
 * distance from the platform centre. Leaving half of mPlatformLength drops the player to the
 * ground. Coming within half of mPlatformLandLength lifts them up, if auto-landing is on and they
 * hold nothing. mIsLanded records which state applies, and both moves bind the player while they
 * tween.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UniRx.Async;

public class StandPlatform : CacheBehaviour
{
	bool mIsLanded;
	public float mPlatformLength;

	public float mPlatformLandLength;


	bool mIsHolded; // 持っている間はこのギミックに乗れないよ

	public bool mIsAutoLand;
	public Vector3 mLandLocalPos;

	void Update()
	{
		// Checks are skipped while the player is bound or the platform is held. Example: with
		// mPlatformLength 100, the player falls off once more than 50 units from the centre. With
		// mPlatformLandLength 40, they auto-land within 20 units.
		if (GameScene.Instance.IsPlayable() && !Player.Instance.IsBind() && !mIsHolded)
		{
			// 退避中は着地処理をしない
			if (mIsLanded)
			{
				// 1) 乗っている間は範囲外判定
				if (Mathf.Abs(Player.Instance.transform.position.x - transform.position.x) > mPlatformLength * 0.5f)
				{
					// 退避
					mIsLanded = false;
					// The flag is cleared before the fall starts, so the next frame goes to the
					// landing branch instead of repeating the fall.
					FallToGround().Forget();
				}
			}
			else
			{
				// 2) 持っているものが無い場合に限り、乗っていない場合は範囲内で着地させる
				if (!mIsLanded && !Player.Instance.IsGrabAny() && mIsAutoLand && Mathf.Abs(Player.Instance.transform.position.x - transform.position.x) <= mPlatformLandLength * 0.5f)
				{
					// 着地
					ClimbToStand().Forget();
				}
			}
		}
	}


	async UniTask FallToGround()
	{
		Player.Instance.StartBind(false);
		Vector3 target = Player.Instance.GetWalkPosition(Player.Instance.transform.position.x);
		await Player.Instance.transform.DOMoveY(target.y, 0.07f).ToAwaiter();
		Player.Instance.TriggerStepWalk();
		Player.Instance.ClearSmallLandObj(this);
		Player.Instance.EndBind();
	}

	async UniTask ClimbToStand()
	{
		Player.Instance.StartBind(false);
		// The target height comes from mLandLocalPos in platform space. Z is then set to the
		// player's walk depth.
		Vector3 target = transform.TransformPoint(mLandLocalPos);
		await Player.Instance.transform.DOMoveY(target.y, 0.07f).ToAwaiter();
		Player.Instance.transform.z(Player.Instance.GetWalkPositionZ());
		Player.Instance.TriggerStepWalk();
		Player.Instance.SetSmallLandObj(this);
		Player.Instance.EndBind();
		// mIsLanded is set only after the tween and bind end.
		mIsLanded = true;
	}

	/// <summary>
	/// Used by other code to put the player on the platform without a bind. The player is lerped
	/// over 0.2 seconds straight to the land point at walk depth.
	/// </summary>
	public async UniTask ClimbToStandByHandle()
	{
		Vector3 to = transform.TransformPoint(mLandLocalPos);
		to.z = Player.Instance.GetWalkPositionZ();

		Vector3 from = Player.Instance.transform.position;
		ICharacterActor chara = Player.Instance;
		chara.PlayActionWalk(100f * KuuMath.Signf(Player.Instance.IsLookRight()));
		await Task.ForNrm(0.2f, t => chara.UpdateStair(Vector3.Lerp(from, to, t)));
		Player.Instance.TriggerStepWalk();
		Player.Instance.SetSmallLandObj(this);
		mIsLanded = true;
	}

	private void OnDisable()
	{
		// Disabling only resets the flag and does not call ClearSmallLandObj on the player.
		mIsLanded = false;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.blue;
		// Both gizmo boxes are centred at the land height and have width only along x.
		Bounds platform_bounds = new Bounds(Vector3.up * mLandLocalPos.y, Vector3.right * mPlatformLength);
		KuuGizmos.DrawLocalBounds(transform, platform_bounds);
		Gizmos.color = Color.red;
		Bounds land_bounds = new Bounds(Vector3.up * mLandLocalPos.y, Vector3.right * mPlatformLandLength);
		KuuGizmos.DrawLocalBounds(transform, land_bounds);
		KuuGizmos.DrawLocalWireSphere(transform, mLandLocalPos, 2f);
	}

	public bool IsLanded()
	{
		return mIsLanded;
	}

	public void OnHold()
	{
		mIsHolded = true;
	}

	public void OnUnHold()
	{
		mIsHolded = false;
	}
}
