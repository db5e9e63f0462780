/*
 * A plate the player turns on while holding a lit LightBalloon. Touching it plays a pull-down
 * animation, sends the balloon flying and starts blinking. Blinking is a looping color tween on
 * the emission sprite plus a particle effect and a guide sound. If the meeting ghost accepts the
 * plate's target, blinking lasts until the ghost stops guiding there; otherwise it runs for four
 * seconds and then stops.
 */
using UnityEngine;
using DG.Tweening;
using UniRx.Async;
public class GuidePlate : TouchObjBase {
	public Color mGuideOnColor = new Color(1.0f, 0.9f, 0.9f, 0.15f);
	public Color mGuideOnFadeColor = new Color(1.0f, 0.9f, 0.9f, 0.05f);
	public Color mGuideOffColor = Color.clear;
	[SerializeField]
	[Child("GuideTo", true)]
	Transform mGuideTo = null;
	[SerializeField]
	[Child("Lamp_e", true)]
	SpriteRenderer mEmission = null;
	[SerializeField]
	[Child("GuidePlateBlinkEffect", true)]
	ParticleSystem mBlinkEffect = null;
	bool mIsEnableGuide = false;
	float mGuideDummyKeepTime = 0;
	Tweener mGuideTween = null;
	protected override void Awake() {
		base.Awake();
		needLamp = false;
		// The tween value moves from 0.5 to 1 and back endlessly, so the color pulses only through
		// the upper half between the fade and on colors. It stays paused until StartBlinking.
		mGuideTween = DOTween.To((t) => {
			CtrlGuideColor(Color.Lerp(mGuideOnFadeColor, mGuideOnColor, t));
		}, 0.5f, 1f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InBounce);
		mGuideTween.Pause();
		CtrlGuideColor(mGuideOffColor);
		mBlinkEffect.Stop();
	}
	void OnEnable() {
		// Re-enabling restarts the effect and sound if the plate is still blinking.
		if( IsBlinking() ) {
			mBlinkEffect.Play();
			SingletonBehaviourInScene<StationGuideSeCtrl>.gi().PlayGuidePlateGuideSe(this);
		}
		else mBlinkEffect.Stop();
	}
	bool IsBlinking() {
		return mIsEnableGuide || mGuideDummyKeepTime > 0;
	}
	protected override LockOnType GetLockOnType() {
		return LockOnType.Combination;
	}
	public override eActionTips GetLockOnActionTips() {
		return eActionTips.TurnOn;
	}
	public override bool CanLockOn() {
		if( !Player.Instance.IsHoldObj<LightBalloon>() || !Player.Instance.GetHoldObj<LightBalloon>().IsLightExist() ) return false;
		return base.CanLockOn();
	}
	public override bool CanTouchWhenHold() {
		return true;
	}
	public override void DoTouchAction() {
		TaskTouch().Forget();
	}
	async UniTask TaskTouch() {
		AudioManager.gi().Play3dSe(SeList.SubmarineGuideMessage, transform.position, 0.5f);
		await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.pulldownitem);
		LightBalloon.gi().StartFly();
		StartBlinking();
		NoCollectReaction();
		await KuuTime.Wait(0.2f);
		Player.Instance.EndBind();
		var meetingGhost = GhostMeetingMove.gi();
		// A plate that is already guiding does not ask the ghost again.
		if( !mIsEnableGuide ) {
			if( meetingGhost && meetingGhost.GuideTo(mGuideTo) ) {
				mIsEnableGuide = true;
				mGuideDummyKeepTime = 0;
			}
			else {
				// Counted down in Update, which stops the blinking when it reaches zero.
				mGuideDummyKeepTime = 4;
			}
		}
	}
	void StopBlinking() {
		// Rewinding puts the tween back at its start before the off color is applied.
		mGuideTween.Rewind(true);
		mGuideDummyKeepTime = 0;
		mIsEnableGuide = false;
		CtrlGuideColor(mGuideOffColor);
		mBlinkEffect.Stop();
		SingletonBehaviourInScene<StationGuideSeCtrl>.gi().StopGuidePlateGuideSe(this);
	}
	void StartBlinking() {
		AudioManager.gi().Play3dSe(SeList.SubmarineGuideOn, transform.position);
		mGuideTween.Play();
		mBlinkEffect.Play();
		SingletonBehaviourInScene<StationGuideSeCtrl>.gi().PlayGuidePlateGuideSe(this);
	}
	void Update() {
		if( mGuideDummyKeepTime > 0 ) {
			// The clamp stops the timer at zero, so StopBlinking runs once.
			mGuideDummyKeepTime = Mathf.Clamp(mGuideDummyKeepTime - KuuTime.Dt, 0, mGuideDummyKeepTime);
			if( mGuideDummyKeepTime <= 0 ) {
				StopBlinking();
			}
		}

		if( mIsEnableGuide ) {
			var meetingGhost = GhostMeetingMove.gi();
			// Guiding ends when the ghost is gone or is no longer heading to this plate's target.
			if( meetingGhost == null || !meetingGhost.IsGuideToTarget(mGuideTo) ) {
				StopBlinking();
				mIsEnableGuide = false;
			}
		}
	}
	void CtrlGuideColor(Color color) {
		mEmission.color = color;
	}
}
