/*
 * Lets the player grab a handle and turn it by pressing the action button. Each press adds speed,
 * which decays every playable frame and is passed to the parent generator. While the handle turns,
 * its angle is copied to the handle sprite and to two dummy rotaters that carry the player's
 * sprites. TaskStartHold walks the player to the grip anchor and binds the sprites. UnGrip
 * releases them. CtrlGrip runs every Update and handles input, decay and rotation.
 */
using UniRx.Async;
using UnityEngine;

public class SpokeHandle : TouchObjBase, IUseStartDemo
{
	[SerializeField, Child("Arrow")]
	SpriteRenderer mArrow;
	[SerializeField, Child("Handle")]
	SpriteRenderer mHandle;
	[SerializeField, Child("Handle")]
	RotateSprite mHandleRotater;
	[SerializeField, Parent]
	GeneratorBase mGenerator;

	[SerializeField, Child("Dummy")]
	RotateSprite mPlayerRotater;
	[SerializeField, Child("DummyEmission")]
	RotateSprite mPlayerRotaterEmission;

	bool mIsGripping;
	public Vector3 mGripAnchor;
	/// <summary>
	/// Speed lives in 0..1. Each push adds cSpeedPerPush, and decay removes cSpeedGravity per
	/// second. With the defaults, 20 pushes from rest reach full speed, and full speed takes 10
	/// seconds to run down to zero.
	/// </summary>
	public float cSpeedGravity = 0.1f;
	public float cSpeedPerPush = 0.05f;
	/// <summary>
	/// Degrees per second at speed 1. The default of 1080 is three turns a second.
	/// </summary>
	public float cMaxSpeedDeg = 360f * 3;

	float mSpeed;
	float mHandleAngle;

	public GhostGenerator mGhostGenerator;

	protected override void Awake()
	{
		base.Awake();
		mIsGripping = false;
		mPlayerRotater.enabled = false;
		mPlayerRotaterEmission.enabled = false;

		AppendLockOnSprite(mHandle);
	}

	public override eActionTips GetLockOnActionTips()
	{
		return eActionTips.Grab;
	}

	public override void DoTouchAction()
	{
		TaskStartHold().Forget();
	}

	#region IUseStartDemo
	public UnityEngine.Object GetContext()
	{
		return this;
	}
	#endregion

	async UniTask TaskStartHold()
	{
		// The bind taken here lasts for the whole grip and is released by EndBind in UnGrip.
		Player.Instance.StartBind(true);

		ICharacterActor chara = Player.Instance;
		await ActorUtil.WalkToTarget(chara, transform.TransformPoint(mGripAnchor).x, 150f, true);
		chara.LookDir(true);

		AudioManager.gi().Play2dSe("touch", 1f, 1.0f);

		Player.Instance.DisableAnimator();
		// The animator is switched off first. Then the player's sprite renderer and its Player_e
		// child renderer are handed to the dummy rotaters, which get the handle angle in CtrlGrip.
		mPlayerRotater.Bind(KuuComp.Get<SpriteRenderer>(this, Player.Instance));
		mPlayerRotater.enabled = true;
		mPlayerRotaterEmission.Bind(KuuComp.GetChild<SpriteRenderer>(Player.Instance, "Player_e"));
		mPlayerRotaterEmission.enabled = true;
		// Input is read only once this flag is set, which happens after the walk ends.
		mIsGripping = true;
	}

	protected override void Update()
	{
		base.Update();
		CtrlGrip();
	}

	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
		Gizmos.color = Color.red;
		KuuGizmos.DrawLocalWireSphere(this.transform, mGripAnchor, 10f);
	}

	void CtrlGrip()
	{
		// Input and decay run only while the scene is playable. Otherwise mSpeed is kept, and the
		// handle goes on turning at that speed. Decay clamps mSpeed to 0..1.
		if (GameScene.Instance.IsPlayable())
		{
			// 操作できる状態で…
			if (mIsGripping)
			{
				ActionGuideCtrl.gi().TryShowGuide(Player.Instance, eActionTips.Rotate);
				if (MyInput.gi().GetButtonDown("DoAction"))
				{
					mSpeed += cSpeedPerPush;
					ActionTipsCtrl.gi().TryHideActionTips();
					mGhostGenerator.RequestSelfTalk();
				}
				else if (MyInput.gi().GetButtonDown("CancelAction"))
				{
					UnGrip();
					ActionTipsCtrl.gi().TryHideActionTips();
				}
				else
				{
					ActionTipsCtrl.gi().TryKeepShowActionTips(eActionTips.Rotate, "DoAction", eActionTips.UnGrab, "CancelAction");
				}
			}

			// 補正で減速させる
			mSpeed = Mathf.Clamp(mSpeed - KuuTime.Dt * cSpeedGravity, 0, 1f);
		}

		if (mSpeed <= 0)
		{
			// At zero the generator still gets the zero speed each frame, but the angle stays
			// where it stopped.
			mGenerator.UpdateSpeed(mSpeed);
			// 止まってたら回転更新しない
			return;
		}

		// Example: speed 0.5 × 1080 × a 1/60 s frame adds 9 degrees this frame. The Mod keeps the
		// angle in 0..360.
		mHandleAngle += mSpeed * cMaxSpeedDeg * KuuTime.Dt;
		mHandleAngle = KuuMath.Mod(mHandleAngle, 360f); // 特性上どーでもいい
		mHandleRotater.mAngle = mHandleAngle;
		mPlayerRotater.mAngle = mHandleAngle;
		mPlayerRotaterEmission.mAngle = mHandleAngle;

		// 回してるポイントなら回転をリンクさせる
		mGenerator.UpdateSpeed(mSpeed);
	}

	void UnGrip()
	{
		ActionGuideCtrl.gi().HideGuide();
		Player.Instance.EndBind();
		mPlayerRotater.enabled = false;
		mPlayerRotaterEmission.enabled = false;
		mIsGripping = false;
		AudioManager.gi().Play2dSe("touch", 1f, 1.0f);
		// This cancels the self talk that each push requests from the ghost generator.
		mGhostGenerator.CancelRequestSelfTalk();
	}
}
