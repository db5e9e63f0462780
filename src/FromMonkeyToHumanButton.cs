/*
 * A floor button the player steps on while facing right. Stepping on it activates a linked switch
 * and clears a stage progress. While the player is within its horizontal bounds, it lifts the
 * player by the button height and registers itself as a small landing object, and it drops the
 * player back on leaving. After it is pressed, or when Init finds the progress already done, it
 * shows the on sprite and stops all of this.
 */
using UnityEngine;
public class FromMonkeyToHumanButton : TouchObjBase, IUseStartDemo {
	[Restrict(typeof(ISwitch))]
	public CacheBehaviour mOpenGate = null;
	[EnumString(typeof(StageProgress))]
	public string mClearedProgress = null;
	[SerializeField]
	[Child("Button", true)]
	SpriteRenderer mButton = null;
	public Sprite mButtonOffSprite = null;
	public Sprite mButtonOnSprite = null;
	bool mIsCleared = false;
	ISwitch OpenGate {
		get {
			// Returns null when no component is assigned; otherwise returns it cast to ISwitch.
			if( !mOpenGate ) return null;
			return mOpenGate as ISwitch;
		}
	}
	const float cButtonHeight = 5;
	public override bool CanLockOn() {
		if( mIsCleared ) return false;
		if( !Player.Instance.IsLookRight() ) return false;
		if( !mCollider.bounds.ContainsX(Player.Instance.transform.position.x) ) return false;
		return base.CanLockOn();
	}
	protected override void Update() {
		base.Update();
		if( mIsCleared ) return;
		if( mCollider.bounds.ContainsX(Player.Instance.transform.position.x) ) {
			// Height is recomputed from the walk position every Update, so the lift does not
			// stack.
			Player.Instance.transform.y(Player.Instance.GetWalkPositionY() + cButtonHeight);
			if( !Player.Instance.IsSetSmallLandObj() ) {
				Player.Instance.SetSmallLandObj(this);
			}
		}
		else {
			Player.Instance.transform.y(Player.Instance.GetWalkPositionY());
			if( Player.Instance.IsSetSmallLandObj() ) {
				Player.Instance.ClearSmallLandObj(this);
			}
		}
	}
	public override bool CanTouchWhenHold() {
		return true;
	}
	protected override bool IsEnableLockOnGuide() {
		return true;
	}
	public override eActionTips GetLockOnActionTips() {
		return eActionTips.StepOn;
	}
	public void Init() {
		if( SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearedProgress) ) {
			SetButtonOn();
		}
	}
	public Object GetContext() {
		return this;
	}
	public override void DoTouchAction() {
		NoCollectReaction();
		ActivateSwitch();
	}
	void SetButtonOn() {
		mButton.sprite = mButtonOnSprite;
		mIsCleared = true;
	}
	void ActivateSwitch() {
		AudioManager.gi().Play3dSe(SeList.MemoryDecoratorRobotButton, transform.position);
		SetButtonOn();
		// The player is lowered and unregistered here because, once mIsCleared is set, Update no
		// longer runs its leave branch.
		Player.Instance.transform.y(Player.Instance.GetWalkPositionY());
		Player.Instance.ClearSmallLandObj(this);
		// Started without awaiting, so the progress is cleared at once.
		OpenGate.ActivateAsync();
		SingletonMonoBehaviour<GameScene>.Instance.ClearProgress(mClearedProgress);
	}
}
