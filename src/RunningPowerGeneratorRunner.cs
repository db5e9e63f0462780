/*
 * Lets the player run on a wheel that drives the parent generator. Touching walks the player over,
 * warps them to the grip anchor and starts gripping. Each playable frame, DoAction adds speed,
 * CancelAction lets go, and speed decays and is clamped to 0..1. The speed turns the rotater
 * sprite, sets the walk animation rate and is passed to the generator. The ghost generator is
 * asked to talk on each push and told to stop on getting off.
 */
using UnityEngine;
using UnityEngine.AI;
using Constant;
using UniRx.Async;
using KuuLibrary;
using KuuStandard;
using System;

public class RunningPowerGeneratorRunner : TouchObjBase, IUseStartDemo
{
	[SerializeField, Brother("RunningPowerGenerator_handrail", isAdditionalChild: true)]
	private SpriteRenderer mHandle;
	[SerializeField, Child("Sprite", isAdditionalChild: true)]
	private SpriteRenderer mWheel;
	[SerializeField, Parent]
	private GeneratorBase mGenerator;
	[SerializeField, Child("Sprite", isAdditionalChild: true)]
	private RotateSprite mRotater;
	private bool mIsGripping;

	// 握った時に移動する場所
	public Vector3 mGripAnchor;

	// 解除した時の場所
	public Vector3 mGetOffAnchor;

	public GhostGenerator mGhostGenerator;

	const float cSpeedGravity = 0.1f;
	const float cSpeedPerPush = 0.025f;
	const float cMaxSpeedDeg = 360f;
	const float cWalkAnimSpeed = 300f;

	float mSpeed = 0;
	float mRunnerAngle = 0f;

	protected override void Awake()
	{
		mIsGripping = false;

		InitTween(mHandle, mWheel);
	}

	public override void DoTouchAction()
	{
		TaskStartHold().Forget();
	}

	public UnityEngine.Object GetContext()
	{
		return this;
	}

	private async UniTask TaskStartHold()
	{
		// The bind set here lasts through the whole grip; only UnGrip calls EndBind.
		Player.Instance.StartBind(true);

		ICharacterActor chara = Player.Instance;

		// 場所に移動
		await ActorUtil.WalkToTarget(
			chara,
			transform.position.x, speed: 150
		);

		// 掴む
		Player.Instance.HideShadow();
		// mGripAnchor is added to the world position as an offset.
		Player.Instance.WarpPosition(
			transform.position + mGripAnchor);
		chara.LookDir(isRight: true);
		AudioManager.gi().Play2dSe("touch", 1f, 1f);
		// Gripping begins only after the walk finishes, so input during the walk is ignored.
		mIsGripping = true;
	}
	
	protected override void Update()
	{
		base.Update();
		// 掴んでる
		CtrlGrip();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.red;
		KuuGizmos.DrawLocalWireSphere(transform, mGripAnchor, 5f);
		KuuGizmos.DrawLocalWireSphere(transform, mGetOffAnchor, 5f);
	}

	// 毎フレーム呼ばれ、押してるときの入力を取ったり、UIを表示したりする
	private void CtrlGrip()
	{
		if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
		{
			if (mIsGripping)
			{
				ActionGuideCtrl.gi().TryShowGuide(
					Player.Instance,
					eActionTips.Run);

				if (MyInput.gi().GetButtonDown("DoAction"))
				{
					// Each press adds 0.025, and decay removes 0.1 per second. A single press from
					// rest therefore dies out in 0.25 s, and 40 presses are needed to reach the
					// cap of 1, ignoring decay.
					mSpeed += cSpeedPerPush;
					mGhostGenerator.RequestSelfTalk();
					// アクション実行したら消す
					ActionTipsCtrl.gi().TryHideActionTips();
				}
				else if (MyInput.gi().GetButtonDown("CancelAction"))
				{
					UnGrip();
					// アクション実行したら消す
					ActionTipsCtrl.gi().TryHideActionTips();
				}
				else
				{
					ActionTipsCtrl.gi().TryKeepShowActionTips(
						eActionTips.Run, "DoAction",
						eActionTips.GetOff, "CancelAction"
					);
				}
			}

			// Decay and clamping run only while the game is playable, so otherwise the speed stays
			// as it was and the wheel below keeps turning at that speed.
			mSpeed = Mathf.Clamp(
				mSpeed - KuuTime.Dt * cSpeedGravity,
				0, 1f
			);
		}

		// 回転処理
		if (mSpeed <= 0)
		{
			// At zero the generator is still told 0 every frame.
			mGenerator.UpdateSpeed(mSpeed);

			// 終わり
			if (mIsGripping)
			{
				((ICharacterActor)Player.Instance).PlayActionIdle();
			}

			return;
		}
		// Turning rate is speed × 360 degrees per second: at 0.5 that is half a turn per second.
		// The result wraps by 360.
		mRunnerAngle += mSpeed * cMaxSpeedDeg * KuuTime.Dt;
		mRunnerAngle = mRunnerAngle.Mod(cMaxSpeedDeg);
		mRotater.mAngle = mRunnerAngle;
		if (mIsGripping)
		{
			((ICharacterActor)Player.Instance).PlayActionWalk(
				(mSpeed * .9f + cSpeedGravity) * cWalkAnimSpeed);
		}
		mGenerator.UpdateSpeed(mSpeed);
	}

	private void UnGrip()
	{
		// UIを消す
		ActionGuideCtrl.gi().HideGuide();
		// 解除
		AudioManager.gi().Play2dSe("touch", 1f, 1f);
		// Only the x of the get-off anchor is used, and it is relative to this object's x.
		Player.Instance.WarpPosition(transform.position.x + mGetOffAnchor.x);
		Player.Instance.ShowShadow();
		Player.Instance.EndBind();

		// アニメーションなども
		mIsGripping = false;

		// refined_02でセリフを止めるために使用
		mGhostGenerator.CancelRequestSelfTalk();
	}
}
