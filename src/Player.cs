/*
 * Controls the player character: each Update reads raw axes into mAxis, calls Sm.Update, re-picks
 * the lock-on target in RefleshTarget and then turns mActionState, mHoldItemState and the water
 * state into an Animator state in CtrlAnim. The Exe* methods are the steps handed to Sm.Set: idle
 * and walk for free movement, Wired and Grab variants that clamp or slow motion, ExeWalkY for
 * crossing between StageLayer depths, ExeOnetimeAnim and ExeUnHoldObj that wait for a clip tagged
 * Onetime, and ExeBind that does nothing while outside code drives the character. Button presses
 * go through JudgeAction or JudgeActionGrab into using, taking, grabbing or dropping stage
 * objects, with mHoldingObject and mGrabObject as the shared state most checks read. Async UniTask
 * methods chain bind, one-time animation and idle for scripted sequences, and Init must run before
 * the static Instance is read.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UniRx.Async;

/// <summary>
/// Values written to mActionState and read back only by CtrlAnim, which maps every value except
/// idle to its own PlayerAnim clip; idle falls through to the final branch, which picks an idle
/// clip from mHoldItemState.
/// </summary>
public enum PlayerAction{
	idle,
	walk,
	getup,
	sitting,
	turn,
	turnfront,
	action,
	useterminal,
	getdown,
	unholditem,
	sleep,
	back,
	swingdown,
	actionfront,
	fallover,
	falloverslow,
	closeeyes,
	gotobed,
	gotosleep,
	actioninbed,
	takeoutitem,
	actionitem,
	hititem,
	pulldownitem,
	actionHead,
	holditem,
	otto
}

/// <summary>
/// Selects the Walk/Idle clip variant in CtrlAnim: none gives the plain clip, middle the Item clip,
/// grab the Grab clip, and head, being the remaining case, the ItemHead clip.
/// </summary>
public enum PlayerHoldItem{
	none,
	middle,
	head,
	grab
}

/// <summary>
/// Water makes CtrlAnim pick the swim clips ahead of every action and makes CanHurryWalk refuse
/// hurrying; OnWaterStay sets it only once the depth rate reaches 1.
/// </summary>
public enum PlayerGround{
	Ground,
	Water,
}

/// <summary>
/// プレイヤークラス
/// </summary>


public class Player : CacheBehaviour, IUseSm, ICameraTarget, ICharacterActor, ITalkHost
{
    /// <summary>
    /// Assigned only in Init, so Instance stays null until Init has run; RefleshTarget passes
    /// Player.Instance to the action guide.
    /// </summary>
    private static Player instance;
    public static Player Instance
    {
        get { return instance; }
    }

    [SerializeField]
    [Me(true)]
    private Animator mAnimator;

    [SerializeField]
    [Me(true)]
    private Rigidbody2D mRigidbody;
    [SerializeField]
    [Me(true)]
    private BoxCollider2D mCollider;
    [SerializeField]
    [Me(true)]
    private SpriteRenderer mSprite;
    /// <summary>
    /// Its sprite is copied onto mMoyamoyaEmissionSprite at the end of every CtrlAnim that does not
    /// return early; the ghost skin deactivates it.
    /// </summary>
    [SerializeField]
    [Child("Player_e", true)]
    private SpriteRenderer mEmission;
    /// <summary>
    /// Mirrors mSprite's current frame, copied in CtrlAnim, so it always shows the same pose as the
    /// body sprite.
    /// </summary>
    [SerializeField]
    [Child("MoyamoyaSprite", true)]
    private SpriteRenderer mMoyamoyaSprite;
    [SerializeField]
    [Child("MoyamoyaSprite_e", true)]
    private SpriteRenderer mMoyamoyaEmissionSprite;
    [SerializeField]
    [Child("Shadow", true)]
    private SpriteRenderer mShadow;
    /// <summary>
    /// Supplies NearStageObjects for RefleshTarget; StartLayerMove disables and empties it during a
    /// depth move, and held or grabbed objects are removed from it with TryUnFind.
    /// </summary>
    [SerializeField]
    [Child("FindArea", true)]
    private PlayerFindArea mFindArea;
    /// <summary>
    /// Parent handed to OnHold for held objects; its world x is where FixedUpdate pins a grabbed
    /// object, and its local x sets the stand-off distance in TaskGrabObj.
    /// </summary>
    [SerializeField]
    [Child("HoldAnchor", true)]
    private Transform mHoldAnchor;
    /// <summary>
    /// IsMyCollider treats this collider as part of the player as well as any collider on the
    /// player's own transform.
    /// </summary>
    [SerializeField]
    [Child("WholeLayerArea", true)]
    private Collider2D mWholeLayerArea;
    [SerializeField]
    [Me(true)]
    private SmKeeperObj mStateMachine;
    /// <summary>
    /// Start colour of the shadow fade in HideSpriteFade and the colour PrewarmForAreaBegin
    /// restores.
    /// </summary>
    [SerializeField]
    private Color mShadowColor;

    /// <summary>
    /// The normal set here and the ghost set below are swapped in by ChangeSkinToNormal and
    /// ChangeSkinToGhost.
    /// </summary>
    public Material mNormalMaterial;
    public Material mNormalMoyamoyaMaterial;
    public RuntimeAnimatorController mNormalAnimatorController;

    public Material mGhostMaterial;
    public Material mGhostMoyamoyaMaterial;
    public RuntimeAnimatorController mGhostAnimatorController;

    /// <summary>
    /// Current lock-on target picked by RefleshTarget; the JudgeAction paths, the tips and
    /// IsCanHoldAction all read it, and ClearTarget empties it when ExeBind starts.
    /// </summary>
    private ActionObjBase mTargetStageObject;
    /// <summary>
    /// TryActionTake refuses to hold or grab while either of these is set, so that path never fills
    /// both at once.
    /// </summary>
    private HoldableObject mHoldingObject;
    private GrabObject mGrabObject;

    /// <summary>
    /// Refreshed by CtrlInput only while the game is playable; every HasX, HasY and X read in the
    /// Exe methods comes from here.
    /// </summary>
    private PlayerAxis mAxis = new PlayerAxis();
    /// <summary>
    /// Chosen by the Exe methods, bind helpers and ICharacterActor calls, then turned into an
    /// Animator state by CtrlAnim in the same or next Update.
    /// </summary>
    private PlayerAction mActionState;
    private PlayerHoldItem mHoldItemState;
    private PlayerGround mGroundState = PlayerGround.Ground;

    /// <summary>
    /// nextStageLayer is only meaningful during ExeWalkY; currentStageLayer changes through
    /// ChangeLayer and InitReset and supplies the walk height and depth.
    /// </summary>
    private StageLayer nextStageLayer;
    private StageLayer currentStageLayer;
    /// <summary>
    /// Direction of the running depth move, true toward the front; ExeWalkY flips it when the
    /// vertical input reverses.
    /// </summary>
    private bool mIsWalkYToFront;

    /// <summary>
    /// 0 out of water, up to 1 when fully submerged; any value above 0 makes footsteps play the wet
    /// sound.
    /// </summary>
    float mWaterDepthRate = 0.0f;

    /// <summary>
    /// Kept between frames so CtrlWalkVelocityX can limit how much the speed changes per frame;
    /// StopImpl zeroes it.
    /// </summary>
    float mVelocityX;
    /// <summary>
    /// Charge time grows while the stick is at full tilt; the no-input time measures how long it
    /// has not been, and both feed the reset rule in CtrlHurryTime.
    /// </summary>
    float mHurryWalkChargeTime;
    float mHurryWalkNoInputTime;
    /// <summary>
    /// Set to true through EnableDeadingWalkSlow; GetWalkSpeed then returns 100 * 0.3 = 30.
    /// </summary>
    bool mIsEnableDeadingWalkSlow = false;
    bool mIsSkinGhost;
    /// <summary>
    /// When set, CalcObjUnholdPos uses the layer's Y as drop height instead of the player's own y.
    /// </summary>
    CacheBehaviour mSmallLandObj;
    /// <summary>
    /// Speeds are in units per second and are multiplied by TimeManager's time speed in
    /// CtrlWalkVelocityX.
    /// </summary>
    const float cWalkSpeed = 100;
    const float cGrabWalkSpeed = 75f;
    public const float cWalkToObjSpeed = 150f;
    private const float cDeadingWalkSlowRate = 0.3f;
    /// <summary>
    /// Time to reach full speed from rest: 100 / 0.1 gives 1000 units/s² when walking, 75 / 0.3
    /// gives 250 units/s² when grabbing.
    /// </summary>
    const float cAccelTimeWalk = 0.1f;
    const float cAccelTimeGrabWalk = 0.3f;
    /// <summary>
    /// After 3.5 s at full tilt walking becomes hurrying at 1.15 times speed; a gap of 0.5 s or
    /// more without full tilt drops the charge.
    /// </summary>
    const float cHurryWalkChargeTime = 3.5f;
    const float cHurryWalkChargeDeadTime = 0.5f;
    const float cHurryWalkSpeedRate = 1.15f;
    /// <summary>
    /// Depth at full submersion below StageLayer.Back.Y; OnWaterStay interpolates toward it by the
    /// depth rate.
    /// </summary>
    const float cWaterOffsetY = -32f;
    const float cInWaterWalkAnimSpeed = 6f / 7f;
    /// <summary>
    /// Units per second along the depth path in ExeWalkY, scaled by SoldanexTime.Dt each frame.
    /// </summary>
    const float cWalkYSpeed = 150f;
    /// <summary>
    /// Drop point computed before ExeUnHoldObj starts and used once its clip ends, so the object
    /// lands where the player stood when the button was pressed.
    /// </summary>
    Vector3 mObjUnHoldPos;
    // ====================
    #region Sm 系

    public NovelViewType ViewType => NovelViewType.Monologue;
    public SmKeeper GetSmKeeper()
    {
        return mStateMachine.Get;
    }
    #endregion
    // ====================
    private void Update()
    {
        // While Sm.IsTask(this) holds, as during TaskGrabObj, no input is read and no Exe step
        // runs; only the animator keeps updating below.
        if (!Sm.IsTask(this)) {
            if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable()) {
                // CtrlInput runs before Sm.Update so the step sees this frame's axes;
                // RefleshTarget is skipped in ExeBind so the target cleared on entering bind stays
                // cleared.
                if (Sm.IsState(this, ExeBind)) {
                    CtrlInput();
                    Sm.Update(this);
                } else {
                    CtrlInput();
                    Sm.Update(this);
                    RefleshTarget();
                }
            } else {
                // When the game is not playable, only one-time clips and bind keep stepping so
                // they can finish; walking states freeze with their last velocity.
                if (Sm.IsState(this, ExeOnetimeAnim) || Sm.IsState(this, ExeBind)) {
                    Sm.Update(this);
                }
            }
        }
        // DisableAnimator turns the animator off during bind, and CtrlAnim is skipped then so
        // nothing overrides the pose the outside code set.
        if (mAnimator.enabled) {
            CtrlAnim();
        }
    }
    // --------------------
    void FixedUpdate()
    {
        // Pins the grabbed object so its grab point stays under mHoldAnchor: anchor x 200,
        // mGrabPosition.x 10 and lossyScale.x -1 give object x 200 - (10 * -1) = 210.
        if(Sm.IsState(this,ExeWalkXGrab)){
            SoldanexTrans.x(mGrabObject.transform, mHoldAnchor.position.x - mGrabObject.mGrabPosition.x * mGrabObject.transform.lossyScale.x);
        }
    }
    #region ExeIdle 系

    void ExeIdle()
    {
        // StopImpl on entry zeroes the carried velocity so returning from a walk does not slide.
        if (Sm.IsFirstStep(this)) {
            StopImpl();
        }
        // Horizontal input wins over vertical; down means moving toward the front layer, and the
        // depth move starts only when CalcIsCanMoveY allows it.
        if (mAxis.HasX) {
            Sm.Set(this, ExeWalkX);
        } else if (mAxis.HasY) {
            bool to_front = mAxis.HasDown;
            if (CalcIsCanMoveY(to_front)) {
                StageLayer next_stage_layer = StageLayer.GetNextLayer(currentStageLayer, to_front);
                StartLayerMove(next_stage_layer, to_front);
                Sm.Set(this, ExeWalkY);
            }
        }
        CtrlHurryTime();
        HoldIdleAnim();
        TryKeepShowTips();
        // When an action fires, the wired-state check is skipped this frame; the action may
        // already have changed the step.
        if (JudgeAction()) {
            return;
        }
        JudgeChangeToSpecialHoldState();
		
    }
    #endregion

    // --------------------
    #region ExeWalkX 系

    void ExeWalkX()
    {
        // The held object's walk action starts once per walk, on the first step, and tips hide
        // while moving.
        if (Sm.IsFirstStep(this)) {
            if (mHoldingObject) {
				mHoldingObject.PlayActionWalk();
            }

            TryHideTips();
        }
        // Facing follows input sign; with no horizontal input the last facing is kept.
        if (mAxis.HasRight) {
            LookToDir(true);
        } else if (mAxis.HasLeft) {
            LookToDir(false);
        }
        CtrlHurryTime();
        CtrlWalkVelocityX(GetWalkSpeed(), cAccelTimeWalk);
        HoldWalkAnim();
        // Leaving the walk happens after velocity was applied this frame, and StopImpl then zeroes
        // it, so releasing the stick stops at once.
        if (!mAxis.HasX) {
            StopImpl();
            Sm.Set(this, ExeIdle);
        }

        if (JudgeAction()) {
            return;
        }

        JudgeChangeToSpecialHoldState();
    }
    #endregion
    // --------------------
    #region ExeWalkY 系

    void ExeWalkY()
    {
        // ExeWalkY ignores horizontal input and keeps x fixed; only the target layer can change.
        if (Sm.IsFirstStep(this)) {
            if (mHoldingObject) {
				mHoldingObject.PlayActionWalk();
            }
        }

        // Reversing vertical input mid-move recomputes the target relative to the layer now
        // targeted, not the layer left, and flips the direction flag.
        if ((mAxis.HasY) && (mAxis.HasDown != mIsWalkYToFront)) {
            mIsWalkYToFront = !mIsWalkYToFront;
            nextStageLayer = StageLayer.GetNextLayer(nextStageLayer, mIsWalkYToFront);
        }
        HoldWalkAnim();

        // Example with Dt = 1/60: step = 150 / 60 = 2.5 units per frame toward the target's Y and
        // playerZ.
        float speed = cWalkYSpeed * SoldanexTime.Dt;
        Vector3 dist = new Vector3(transform.position.x, nextStageLayer.Y, nextStageLayer.playerZ);
        Vector3 delta = dist - transform.position;
        Vector3 vell = delta.normalized * speed;
        // Snaps when the remaining distance is at most one step, so the move never overshoots;
        // ChangeLayer then re-enables collider and find area.
        if (delta.sqrMagnitude <= speed * speed) {
            transform.position = dist;
            ChangeLayer(nextStageLayer);
            Sm.Set(this, ExeIdle);
        } else {
            transform.position += vell;
        }
    }
    #endregion
    // --------------------
    #region ExeIdleWired 系

    void ExeIdleWired()
    {
        // Same as ExeIdle but without depth moves; the held wired object keeps the player on one
        // line.
        if (Sm.IsFirstStep(this)) {
            StopImpl();
        }
        if (mAxis.HasX) {
            Sm.Set(this, ExeWalkXWired);
        }
        HoldIdleAnim();
        TryKeepShowTips();
        if (JudgeAction()) {
            return;
        }

        // Runs last so a drop or unwire during this step returns to ExeIdle.
        TryEndWiredState();
    }
    #endregion

    // --------------------
    #region ExeWalkXWired 系
    void ExeWalkXWired()
    {
        // Same walk as ExeWalkX, then clamps x to the held object's wire range; mHoldingObject is
        // expected to be set here, as this state is entered from JudgeChangeToSpecialHoldState.
        if (Sm.IsFirstStep(this)) {
            TryHideTips();
            if (mHoldingObject) {
				mHoldingObject.PlayActionWalk();
            }
        }
        if (mAxis.HasRight) {
            LookToDir(true);
        } else if (mAxis.HasLeft) {
            LookToDir(false);
        }
        CtrlHurryTime();
        CtrlWalkVelocityX(GetWalkSpeed(), cAccelTimeWalk);
        HoldWalkAnim();

        // Hitting a bound zeroes rigidbody velocity and places x on the bound; mVelocityX is left
        // as is, so the next CtrlWalkVelocityX pushes again and is clamped again.
        float min,max;
        mHoldingObject.GetWireMinMax(out min, out max);

        if (transform.position.x < min) {
            mRigidbody.velocity = Vector3.zero;
            SoldanexTrans.x(transform, min);
        }
        if (transform.position.x > max) {
            mRigidbody.velocity = Vector3.zero;
            SoldanexTrans.x(transform, max);
        }

        if (!mAxis.HasX) {
            StopImpl();
            Sm.Set(this, ExeIdleWired);
        }
        if (JudgeAction()) {
            return;
        }
        
        TryEndWiredState();
    }
    #endregion

    // --------------------
    #region ExeIdleGrab 系

    void ExeIdleGrab()
    {
        // Grab idle offers only grab actions: no depth moves, no wired check, and DoAction or
        // CancelAction go through JudgeActionGrab.
        if (Sm.IsFirstStep(this)) {
            StopImpl();
        }

        if (mAxis.HasX) {
            Sm.Set(this, ExeWalkXGrab);
        }
        HoldIdleAnim();
        TryKeepShowTips();
        JudgeActionGrab();
    }

    #endregion


    // --------------------
    #region ExeWalkXGrab 系
    void ExeWalkXGrab()
    {
        // No LookToDir call here, so facing stays as set when the grab began.
        if (Sm.IsFirstStep(this)) {
            TryHideTips();
        }

        CtrlHurryTime();
        CtrlWalkVelocityX(cGrabWalkSpeed, cAccelTimeGrabWalk);
        HoldWalkAnim();

        // A wired grab object limits x the same way the wired hold does.
        if(mGrabObject.IsWired()) {
            float min, max;
            mGrabObject.GetWireMinMax(out min, out max);
            if (transform.position.x < min) {
                mRigidbody.velocity = Vector3.zero;
                SoldanexTrans.x(transform, min);
            }
            if (transform.position.x > max) {
                mRigidbody.velocity = Vector3.zero;
                SoldanexTrans.x(transform, max);
            }
        }

        if (!mAxis.HasX) {
            StopImpl();
            Sm.Set(this, ExeIdleGrab);
        }

        JudgeActionGrab();
    }
    #endregion

    // --------------------
    #region ExeOnetimeAnim 系
    void ExeOnetimeAnim()
    {
        // The first step only stops; the end test waits a step because CtrlAnim, which plays the
        // new clip, runs after Sm.Update in Update and the animator would still report the
        // previous state.
        if (Sm.IsFirstStep(this)) {
            StopImpl();
        } else {

            if (IsEndOnetimeAnim()) {
                Sm.Set(this, ExeIdle);
                HoldIdleAnim();
            }
        }
    }
    #endregion
      // --------------------
    #region ExeUnHoldObj 系
    void ExeUnHoldObj()
    {
        // Sets unholditem directly, so the drop plays its clip while this step waits for the end.
        if (Sm.IsFirstStep(this)) {
            StopImpl();
            mActionState = PlayerAction.unholditem;
        } else {

            if (IsEndOnetimeAnim()) {
                // Object is reparented to the current stage area at mObjUnHoldPos on the player's
                // own layer, with toFloor true.
                UnHoldObjToStage(SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.transform, mObjUnHoldPos, gameObject.layer, true);
                Sm.Set(this, ExeIdle);
                HoldIdleAnim();
            }
        }
    }
    #endregion
    // --------------------
    #region ExeBind 系

    void ExeBind()
    {
        // Bind does nothing after entry; outside code moves the character until EndBind or
        // StartIdle.
        if (Sm.IsFirstStep(this)) {
            TryHideTips();
            ClearTarget();
        }
    }
    #endregion
    // --------------------
    private void StopImpl()
    {
        // Zeroes both the stored and the physical velocity so the next acceleration starts from
        // rest, and returns a held object to its idle action.
        mVelocityX = 0;
        mRigidbody.velocity = Vector2.zero;
		if(mHoldingObject)
		{
			mHoldingObject.PlayActionIdle();
		}
    }

    // --------------------
    private void CtrlInput()
    {
        // Raw axes are used, so mAxis holds unsmoothed values.
        float y = MyInput.gi().GetVerticalRaw();
        float x = MyInput.gi().GetHorizontalRaw();
        mAxis.Update(x, y);
    }
    // --------------------
    private void CtrlHurryTime()
    {
        // Charges only at full tilt (clamped |X| equal to 1) and only when CanHurryWalk allows;
        // the no-input time resets to 0 then.
        if (Mathf.Abs(Mathf.Clamp(mAxis.X, -1, 1)) == 1f && CanHurryWalk()) {
            mHurryWalkChargeTime += SoldanexTime.Dt;
            mHurryWalkNoInputTime = 0;
        } else {
            mHurryWalkNoInputTime += SoldanexTime.Dt;
            // Before the charge reaches 3.5 s any slack resets it; once charged, a gap under 0.5 s
            // keeps it. Example: right held 4 s, released 0.3 s, pressed again: still hurrying.
            if (mHurryWalkNoInputTime >= cHurryWalkChargeDeadTime || mHurryWalkChargeTime < cHurryWalkChargeTime) {
                mHurryWalkChargeTime = 0;
            }
        }
    }
    // --------------------
    private void CtrlWalkVelocityX(float max_speed, float accel_time)
    {
        // Hurry sets the speed outright; otherwise speed approaches the target at max_speed /
        // accel_time per second.
        float target_rate = Mathf.Clamp(mAxis.X, -1f, 1f);
        if (IsHurryWalk()) {
            float target_velocity_hurry = max_speed * TimeManager.gi().GetTimeSpeed() * target_rate * cHurryWalkSpeedRate;
            mVelocityX = target_velocity_hurry;
        } else {
            float target_velocity = max_speed * TimeManager.gi().GetTimeSpeed() * target_rate;
            float accel = max_speed / accel_time;
            // Example walking at Dt = 1/60: accel 1000, limit about 16.7 per frame, so from 0 the
            // target 100 is reached in 6 frames.
            mVelocityX = Mathf.Clamp(target_velocity, mVelocityX - accel * SoldanexTime.Dt, mVelocityX + accel * SoldanexTime.Dt);
        }
        // Vertical velocity is always zeroed; y is controlled elsewhere.
        mRigidbody.velocity = new Vector2(mVelocityX, 0);
    }
    private float GetWalkSpeed() {
        return cWalkSpeed * (mIsEnableDeadingWalkSlow ? cDeadingWalkSlowRate : 1f);
    }

    public void EnableDeadingWalkSlow() {
        mIsEnableDeadingWalkSlow = true;
    }
    // --------------------
    private bool IsHurryWalk()
    {
        // Needs both the full charge and CanHurryWalk, so grabbing or entering water ends hurry
        // even with the charge kept.
        return mHurryWalkChargeTime >= cHurryWalkChargeTime && CanHurryWalk();
    }
    // --------------------
    private bool CanHurryWalk()
    {
        return !IsGrabAny() && !(mGroundState == PlayerGround.Water);
    }
    // --------------------
    private void CtrlAnim()
    {
		PlayerAnim anim;

		bool isEnableHoldMatAnim = false;
        bool swing_speed = true;

        // Water is tested first, so it overrides every action; swim leaves animator speed alone
        // for OnWaterStay or HoldWalkAnim to set.
        if (mGroundState == PlayerGround.Water) {
            if (mActionState == PlayerAction.walk) {
                anim = PlayerAnim.Swim;
                swing_speed = false;
            } else {
                anim = PlayerAnim.SwimIdle;
            }
        }
        else if (mActionState == PlayerAction.getup)
        {
			anim = PlayerAnim.GetUp;
        }
        else if (mActionState == PlayerAction.sitting)
        {
			anim = PlayerAnim.Sitting;
        }
        else if (mActionState == PlayerAction.turn)
        {
			anim = PlayerAnim.Turn;
        }
        else if (mActionState == PlayerAction.turnfront)
        {
			anim = PlayerAnim.TurnFront;
        }
		else if (mActionState == PlayerAction.action)
		{
			anim = PlayerAnim.Action;
		}
        else if (mActionState == PlayerAction.useterminal)
        {
			anim = PlayerAnim.UseTerminal;
        }
        else if (mActionState == PlayerAction.getdown)
        {
			anim = PlayerAnim.GetDown;
        }
		else if (mActionState == PlayerAction.sleep)
		{
			anim = PlayerAnim.Sleep;
		}
		else if (mActionState == PlayerAction.back)
		{
			anim = PlayerAnim.Back;
		}
		else if (mActionState == PlayerAction.swingdown)
		{
			anim = PlayerAnim.SwingDown;
		}
        else if (mActionState == PlayerAction.actionfront) {
			anim = PlayerAnim.ActionFront;
		}
        else if (mActionState == PlayerAction.fallover) {
			anim = PlayerAnim.FallOver;
		}
        else if (mActionState == PlayerAction.falloverslow) {
			anim = PlayerAnim.FallOverSlow;
		}
		else if (mActionState == PlayerAction.closeeyes)
		{
			anim = PlayerAnim.CloseEyes;
		}
		else if (mActionState == PlayerAction.gotobed)
		{
			anim = PlayerAnim.GotoBed;
		}
		else if (mActionState == PlayerAction.gotosleep)
		{
			anim = PlayerAnim.GotoSleep;
		}
		else if (mActionState == PlayerAction.actioninbed)
		{
			anim = PlayerAnim.ActionInBed;
		}
		else if (mActionState == PlayerAction.takeoutitem)
		{
			// Only the actions that flag this keep the held object active; other actions such as
			// sleep or turn deactivate it at the end of CtrlAnim.
			anim = PlayerAnim.TakeOutItem;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.actionitem)
		{
			anim = PlayerAnim.ActionItem;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.hititem)
		{
			anim = PlayerAnim.HitItem;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.pulldownitem)
		{
			anim = PlayerAnim.PullDownItem;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.actionHead)
		{
			anim = PlayerAnim.ActionHead;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.otto)
		{
			anim = PlayerAnim.Otto;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.holditem)
		{
			anim = PlayerAnim.HoldItem;
            isEnableHoldMatAnim = true;
		}
		else if (mActionState == PlayerAction.unholditem)
		{
			anim = PlayerAnim.UnHoldItem;
            isEnableHoldMatAnim = true;
		}
		else if(mActionState == PlayerAction.walk)
		{
			// Walk chooses its clip by hold state and keeps the speed set by HoldWalkAnim or
			// PlayActionWalk.
			anim = mHoldItemState == PlayerHoldItem.none ? PlayerAnim.Walk : (mHoldItemState == PlayerHoldItem.middle ? PlayerAnim.WalkItem : (mHoldItemState == PlayerHoldItem.grab ? PlayerAnim.WalkGrab : PlayerAnim.WalkItemHead));
			isEnableHoldMatAnim = true;
            swing_speed = false;
        }
        else {

            //吸いつき演出対策
            var state = mAnimator.GetCurrentAnimatorStateInfo(0);
            // Splits the walk cycle into sixths; within slices 1 to 2.2 and 4 to 5.2 the walk
            // keeps playing. Example: normalizedTime 1.25 gives 0.25 / (1/6) = 1.5, so it returns.
            if (new[] { PlayerAnim.Walk, PlayerAnim.WalkItem, PlayerAnim.WalkGrab }.Select((x) => Animator.StringToHash("Base Layer." + x.state_name)).Contains(state.fullPathHash)) {
                var norm = (state.normalizedTime % 1f) / (1 / 6f);
                if ((1f <= norm && norm < 2 + (1 / 5f)) ||
                    (4f <= norm && norm < 5 + (1 / 5f))
                ) {
                    // This return also skips the speed reset, the held object's SetActive and the
                    // overlay sprite copy for the frame.
                    return;
                }
            }

			anim = mHoldItemState == PlayerHoldItem.none ? PlayerAnim.Idle : (mHoldItemState == PlayerHoldItem.middle ? PlayerAnim.IdleItem : (mHoldItemState == PlayerHoldItem.grab ? PlayerAnim.IdleGrab : PlayerAnim.IdleItemHead));
			isEnableHoldMatAnim = true;
		}
		mAnimator.Play(anim.state_name);
        // Clips that do not scale with movement reset the speed to 1 so a previous walk speed does
        // not carry over.
        if (swing_speed) {
            mAnimator.speed = 1f;
        }
		if (mHoldingObject != null)
		{
			mHoldingObject.gameObject.SetActive(isEnableHoldMatAnim);
		}
        // Copied after Play, so the overlays take the frame the animator last wrote.
        mMoyamoyaSprite.sprite = mSprite.sprite;
        mMoyamoyaEmissionSprite.sprite = mEmission.sprite;
    }
    // --------------------
    private bool JudgeActionGrab()
    {
        // DoAction is consumed only if TryActionUseGrab succeeds; CancelAction always releases the
        // grab.
        if (MyInput.gi().GetButtonDown("DoAction") && TryActionUseGrab()) {
            return true;
        }
        if (MyInput.gi().GetButtonDown("CancelAction")) {
            ActionUnGrabObj();
            return true;
        }
        return false;
    }

    // --------------------
    private bool JudgeAction()
    {
        // With a target, pressing Vertical triggers use only when the vertical part outweighs the
        // horizontal and the target accepts that direction.
        if (mTargetStageObject != null) {
            if (MyInput.gi().GetButtonDown("Vertical")) {
                Vector2 axis = new Vector2(MyInput.gi().GetHorizontalRaw(), MyInput.gi().GetVerticalRaw());
                if (Mathf.Abs(axis.y) > Mathf.Abs(axis.x)) {
                    bool is_up = axis.y > 0;
                    if (mTargetStageObject.CanActionByUp() && is_up || mTargetStageObject.CanActionByDown() && !is_up) {
                        if (TryActionUse()) {
                            return true;
                        }
                    }
                }
            }
        }
        // Use is tried before take, so a touch action wins over picking up.
        if (MyInput.gi().GetButtonDown("DoAction")) {
            if (TryActionUse()) {
                return true;
            }
            if (TryActionTake()) {
                return true;
            }
        }
        // CancelAction drops only when something is held; TryActionUnHoldObj returns false
        // otherwise.
        if (MyInput.gi().GetButtonDown("CancelAction") && TryActionUnHoldObj()) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Returns true even when only a monologue plays, so the press counts as handled; non-touch
    /// targets that are neither holdable nor grabbable return false.
    /// </summary>
    bool TryActionUseGrab()
    {
        if (mTargetStageObject) {
            if (mTargetStageObject is TouchObjBase) {
                var touch_obj = (TouchObjBase)mTargetStageObject;
                if (touch_obj.CanTouchWhenGrab()) {
                    touch_obj.DoTouchAction();
                    return true;
                } else {
                    SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantTouchByHoldOrGrab");
                    return true;
                }
            } else if (mTargetStageObject is HoldableObject || mTargetStageObject is GrabObject) {
                SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantHoldByHoldOrGrab");
                return true;
            }
        }
        return false;
    }
    // --------------------
    private bool TryActionUse()
    {
        // Holding plus a touch target: touch if allowed or debug clear, else the held object's own
        // action, else a specific monologue for the balloon at the train door, else the general
        // one.
        if (IsHoldAny()) {
            if (mTargetStageObject != null) {
                if (mTargetStageObject is TouchObjBase) {
                    var touch_obj = (TouchObjBase)mTargetStageObject;
                    if (touch_obj.CanTouchWhenHold() || Util.IsInputDebugClear()) {
                        touch_obj.DoTouchAction();
                        return true;
                    } else if (mHoldingObject.CanHoldAction) {
                        mHoldingObject.DoHoldAction();
                        return true;
                    } else if (touch_obj is EnterTrainDoor && mHoldingObject is LightBalloon) {
                        SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Station", "CantEnterByBalloon");
                        return true;
                    } else {
                        SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantTouchByHoldOrGrab");
                        return true;
                    }
                } else if (mTargetStageObject != null && mTargetStageObject is PlaceArea) {
                    PlaceArea placeArea = mTargetStageObject as PlaceArea;
                    TaskUnHoldObjToPlaceArea(placeArea).Forget();
                    return true;
                } else if (mHoldingObject is Umbrella && ((Umbrella)mHoldingObject).CanCatchByThis(mTargetStageObject)) {
                    ((Umbrella)mHoldingObject).CatchObj(mTargetStageObject);
                    return true;
                } else if (mTargetStageObject is Cup  && ((Cup)mTargetStageObject).TryPutInTeaPack()) {
                    return true;
                } else if (mTargetStageObject is TeaPack && ((TeaPack)mTargetStageObject).TryPutInTeaPack()) {
                    return true;
                } else if (mHoldingObject.CanHoldAction) {
                    mHoldingObject.DoHoldAction();
                    return true;
                }
            } else if (mHoldingObject.CanHoldAction) {
                mHoldingObject.DoHoldAction();
                return true;
            }
        } else if (mTargetStageObject && mTargetStageObject is TouchObjBase) {
            ((TouchObjBase)mTargetStageObject).DoTouchAction();
            return true;
        }
        // Returning false lets JudgeAction go on to TryActionTake.
        return false;
    }
    // --------------------
    private bool TryActionTake()
    {
        // When already holding or grabbing, the monologue plays but false is returned.
        if (mTargetStageObject) {
            if (mTargetStageObject is HoldableObject) {
                if (IsHoldOrGrabAny()) {
                    SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantHoldByHoldOrGrab");
                } else {
                    var target_holdable = mTargetStageObject as HoldableObject;
                    TaskHoldObj(target_holdable).Forget();
                    return true;
                }
            } else if (mTargetStageObject is GrabObject) {
                if (IsHoldOrGrabAny()) {
                    SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantHoldByHoldOrGrab");
                } else {
                    var target_grab = mTargetStageObject as GrabObject;
                    GrabObj(target_grab);
                    return true;
                }
            }
        }
        return false;
    }

    //おいて良いか判定
    public bool CalcObjUnholdPosIsInLight(Vector2 obj_collider_size) {
        // Raises the box centre by half its height so its bottom sits on the drop point: size (40,
        // 30) gives centre y level + 1 + 15.
        Vector3 pos = CalcObjUnholdPos() + Vector3.up * obj_collider_size.y * 0.5f;
        Vector3 size = obj_collider_size;
        return LampUtil.CalcBoxIsInLamp(pos,size);
    }
    const float cUnholdMarginX = 19f;
    //おくオブジェの位置
    public Vector3 CalcObjUnholdPos() {
        // Standing on a small land object raises the player's y, so the layer's Y is used to drop
        // to the floor instead.
        float level = mSmallLandObj != null ? currentStageLayer.Y : transform.position.y;
        return new Vector3(
            transform.position.x + (IsDirectionRight() ? 1 : -1) * cUnholdMarginX,//20だとプレイヤーの先にまとめて置かれる事があるので、少し離してみた
            level + 1f,
            transform.position.z - 1//後ろに置く事でオブジェクト自身をライトの中で判定しないようにする
        );
    }

    // --------------------
    private bool TryActionUnHoldObj()
    {
        // Returns true whenever something is held, even when the drop is refused, so the press is
        // consumed.
        if (!IsHoldAny()) {
            return false;
        }
        // Stored now so ExeUnHoldObj drops at this point after its clip ends.
        mObjUnHoldPos = CalcObjUnholdPos();
        //持っているものがライトの当たり判定の中に入っているなら置くチェックをパスする
        if (CalcObjUnholdPosIsInLight(mHoldingObject.ColliderSize) || mHoldingObject.IsWired() || Util.IsInputDebugClear()) {
            Sm.Set(this, ExeUnHoldObj);
        } else {
            SingletonMonoBehaviour<GameScene>.Instance.Monologue.PlayTextByKey("Monologue/Common", "CantPutNoLight");
            // A refused drop plays the otto clip through ExeOnetimeAnim, and GhostFireworks is
            // told only when present.
            PlayAnimOnetimeCore(PlayerAction.otto);
            if(GhostFireworks.gi()){
                GhostFireworks.gi().UseOtto();
            }
        }
        return true;
    }
    // --------------------
    public void ActionUnGrabObj()
    {
		// next_hold stays null unless OnUnGrab fills it.
		HoldableObject next_hold = null;
		mGrabObject.OnUnGrab(ref next_hold);
        mGrabObject = null;
        // The grab froze X; it is released here. next_hold is set by OnUnGrab when the grab hands back
        // something to hold.
        mRigidbody.constraints &= ~RigidbodyConstraints2D.FreezePositionX;
        // Without a returned object the hold state resets and idle resumes; with one, TaskHoldObj
        // runs, and HoldObj sets the middle state and a one-time clip ending in ExeIdle.
        if (next_hold == null) {
			AudioManager.gi().Play2dSe("touch");
            mHoldItemState = PlayerHoldItem.none;
            Sm.Set(this, ExeIdle);
        } else {
			AudioManager.gi().Play2dSe("touch");
			TaskHoldObj(next_hold).Forget ();
        }
    }

    bool JudgeChangeToSpecialHoldState(){
        // Enters wired idle only from outside the wired pair, so repeated calls do not restart it.
        if (IsHoldAny() && mHoldingObject.IsWired()) {
            if (!Sm.IsState(this, ExeIdleWired) && !Sm.IsState(this, ExeWalkXWired)) {
                Sm.Set(this, ExeIdleWired);
                return true;
            }
		}
        return false;
    }
    public void TryEndWiredState(){
        // Leaves the wired pair for ExeIdle once nothing is held or the held object is no longer
        // wired.
        if (!IsHoldAny() || !mHoldingObject.IsWired()) {
            if (Sm.IsState(this, ExeIdleWired) || Sm.IsState(this, ExeWalkXWired)) {
                Sm.Set(this, ExeIdle);
            }
        }
    }
    void RefleshTarget()
    {
		// Candidates are found objects that allow lock-on, replaced by their lock proxies.
		var lockCandidates = mFindArea.NearStageObjects.Where(obj =>{
            return obj.CanLockOn();
        }).ToList().ConvertAll((x)=>x.TryGetLockProxy());
		// An umbrella touching baggage adds that baggage as a candidate.
		if(IsHoldObj<Umbrella>() && ((Umbrella)mHoldingObject).IsTouchBaggage())
        {
			lockCandidates.Add(((Umbrella)mHoldingObject).GetBaggage());
		}

        // With several candidates the lowest score wins: horizontal distance from a point 19 units
        // ahead of the collider centre, plus 3 for anything but holdables and laundry piles.
        // Facing right at 100: holdable at 130 scores 11, touch object at 125 scores 9 and wins.
        ActionObjBase target = lockCandidates.Count switch {//Linqで書いてたらすげぇ不格好だったのでこっち採用
            0 => null,
            1 => lockCandidates[0],
            _ => lockCandidates.OrderBy(obj => {
                var objPos = obj.GetCenterPos();
                float margin = cUnholdMarginX * (IsDirectionRight() ? 1f : -1f);
                var playerBoundsPos = new Vector2(mCollider.bounds.center.x + margin, mCollider.bounds.center.y);
                float bonus = (
                    obj is HoldableObject ||
                    obj is LaundryClothPile//ここの色々で洗濯カゴを調べないよーに
                ) ? 0 : 3;
                return Mathf.Abs(objPos.x - playerBoundsPos.x) + bonus;
            }).First(),
        };

        // The old target is locked off before the new one is locked on; an unchanged target is
        // relocked only when it asks through NeedUpdateLockOn.
        if (target != mTargetStageObject) {
            if (mTargetStageObject) {
                mTargetStageObject.LockOff();
            }
            if (target) {
                target.LockOn();
            }
            mTargetStageObject = target;
		}
        else if (mTargetStageObject != null && mTargetStageObject.NeedUpdateLockOn()) {
            mTargetStageObject.LockOff();
            mTargetStageObject.LockOn();
        }

        // The hold-action guide shows when the held object's action would run and hides otherwise;
        // objects with no tips leave the guide untouched.
        if (mHoldingObject != null && mHoldingObject.GetHoldActionTips() != eActionTips.None) {
            if (IsCanHoldAction() && mHoldingObject.WillWorkHoldAction) {
                ActionGuideCtrl.gi().ShowGuide(Player.Instance, mHoldingObject.GetHoldActionTips());
            } else {
                ActionGuideCtrl.gi().HideGuide();
            }
        }
    }
    void ClearTarget()
    {
        // Locks off before clearing so the target does not keep its lock-on state.
        if (mTargetStageObject) {
            mTargetStageObject.LockOff();
            mTargetStageObject = null;
        }
    }

    // --------------------
    private bool IsEndOnetimeAnim()
    {
        // Finished means one full play (normalizedTime at least 1); a state without the Onetime
        // tag is logged and reported finished, so waiters do not hang.
        var st = mAnimator.GetCurrentAnimatorStateInfo(0);
        if (st.IsTag("Onetime")) {
            return st.normalizedTime >= 1f;
        } else {
            Debug.LogErrorFormat(this, "playing anim {0} is not Onetime", st);
        }

        return true;
    }
    // --------------------
    private void StartLayerMove(StageLayer stageLayer, bool is_to_front){
        // Collider and find area are off during the move so nothing blocks or is targeted in
        // between; found objects are dropped.
        mIsWalkYToFront = is_to_front;
        nextStageLayer = stageLayer;
        mCollider.enabled = false;
        mFindArea.DisableFind();
        mFindArea.ResetFound();
    }
    // --------------------
    private void ChangeLayer(StageLayer stageLayer)
    {
        // Re-enables what StartLayerMove disabled; WarpPosition also passes through here.
        currentStageLayer = stageLayer;
        mCollider.enabled = true;
        mFindArea.EnableFind();
    }
    // --------------------
    public void TriggerStepWalk()
    {
        // Footsteps are muted during area changes.
        SeList area_se = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.GetFootStepSe();
        if (SingletonMonoBehaviour<GameScene>.Instance.IsAreaChanging()) {
            return;
        }

        PlayStepSe(area_se);
    }
    // --------------------
    public async UniTask PlayAreaChangeStepSe()
    {
        // Three steps at volumes 0.9, 0.567 and 0.233, after a 0.1 s start; spacing is 0.25 s if
        // hurrying at the start, else 0.28 s.
        var area_se = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.GetFootStepSe();
        bool is_hurry_walk = IsHurryWalk();
        int play_num = 3;
        await SoldanexTime.Wait(cAccelTimeWalk);
        for (int i = 0; i < play_num; i++){
            PlayStepSe(area_se, 0.9f - (float)i / play_num);
            await SoldanexTime.Wait(is_hurry_walk ? 0.25f : 0.28f);
        }
    }

    // --------------------
    private void PlayStepSe(SeList area_se, float volume = 1f)
    {
        // Pitch varies between 0.7 and 1.3 per step; any water depth plays the wet sound instead
        // of the area sound, and SeList.none plays nothing.
        float pitch = UnityEngine.Random.Range(0.7f, 1.3f);
        if (mWaterDepthRate > 0f) {
            AudioManager.gi().Play2dSe(SeList.footstep_wet, volume, pitch);
        } else {
            if (area_se != SeList.none) {
                AudioManager.gi().Play2dSe(area_se, volume, pitch);
            }
        }
    }

    // --------------------
    bool CalcIsCanMoveY(bool isFront)
    {
        // Fails when no layer exists in that direction or the area forbids it, before any physics
        // query.
        if (!StageLayer.IsNextInRange(currentStageLayer, isFront)) {
            return false;
        }
        StageLayer next_stage_layer = StageLayer.GetNextLayer(currentStageLayer, isFront);
        if (!SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.IsCanMoveToLayer(next_stage_layer)) {
            return false;
        }

        float offset_x = mCollider.bounds.min.x;
        // Casts a line across the collider width at foot height moved to the next layer, plus 10:
        // y 0, next Y -40, bottom -2 gives -2 - 40 + 10 = -32.
        float offset_y = mCollider.bounds.min.y - (transform.position.y - next_stage_layer.Y) + 10f;

        var block = Util.LineCastCollision(
            new Vector2(offset_x, offset_y),
            new Vector2(offset_x + mCollider.bounds.size.x, offset_y),
            1 << next_stage_layer.Layer | 1 << LayerMask.NameToLayer("Default"),
            true
        );
        // Anything on the next layer's physics layer or Default along the line blocks the move.
        if (block.collider != null) {
            return false;
        }
        return true;
    }
    // --------------------
    private bool IsDirectionRight()
    {
        // Reads back the sign set by LookToDir; a scale x of 0 counts as right.
        return transform.localScale.x >= 0f;
    }
    // --------------------
    #region Obj を持つ系
    // --------------------
    public async UniTask TaskHoldObj(HoldableObject targetHoldable)
    {
        // Taking from a high place plays actionHead bound and returns to idle first; the area is
        // told the object left before HoldObj.
        PlaceArea placedArea = targetHoldable.TryGetPlacedArea();
        if (placedArea) {
            if (placedArea.mIsHighPlace) {
                //上から取った反動演出
                await StartBindWithOnetimeAnim(PlayerAction.actionHead);
                StartIdle();
            }
            placedArea.OnTakeObject();
        }
        HoldObj(targetHoldable);
    }

    public void HoldObj(HoldableObject targetHoldable)
    {
        // Holding removes the object from the find area so it cannot be targeted, and plays
        // holditem through ExeOnetimeAnim.
        mHoldingObject = targetHoldable;
        mHoldingObject.OnHold(mHoldAnchor.transform);
        mFindArea.TryUnFind(mHoldingObject);
        mHoldItemState = PlayerHoldItem.middle;
        PlayAnimOnetimeCore(PlayerAction.holditem);
    }


    private async UniTask TaskUnHoldObjToPlaceArea(PlaceArea placeArea)
    {
        // Placing high uses actionHead, placing low unholditem; the object moves to the area only
        // after the clip ends.
        if (placeArea.mIsHighPlace) {
            //上に置く反動演出
            await StartBindWithOnetimeAnim(PlayerAction.actionHead);
            StartIdle();
        } else {
            await StartBindWithOnetimeAnim(PlayerAction.unholditem);
            StartIdle();
        }
        placeArea.PutObject(mHoldingObject);
        UnHoldObjCommon();
    }
    // --------------------
    private void UnHoldObjToStage(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        // The object handles its own reparenting and position; the player side is then cleared.
        mHoldingObject.OnUnHold(parent, position, layer, toFloor);
        UnHoldObjCommon();
    }

    // --------------------
    public bool IsHoldOrGrabAny()
    {
        return IsHoldAny() || IsGrabAny();
    }
    // --------------------
    public bool IsHoldAny()
    {
        return mHoldingObject != null;
    }
    // --------------------
    public bool IsHoldObj(HoldableObject holdable)
    {
        return mHoldingObject != null && mHoldingObject == holdable;
    }
    // --------------------
    public bool IsHoldObj<T>() where T : HoldableObject
    {
        return IsHoldAny() && mHoldingObject is T;
    }
    // --------------------
    public T GetHoldObj<T>() where T : HoldableObject
    {
        return mHoldingObject as T;
    }
    // --------------------
    public T StealHoldObj<T>() where T : HoldableObject
    {
        // Clears the player's hold without calling OnUnHold, leaving the object's state to the
        // caller.
        var steal = GetHoldObj<T>();
        UnHoldObjCommon();
        return steal;
    }
    // --------------------
    public HoldableObject StealHoldObj()
    {
        var steal = mHoldingObject;
        UnHoldObjCommon();
        return steal;
    }
    // --------------------
    public void UnHoldObj(HoldableObject obj)
    {
        UnHoldObjCommon();
    }

    public async UniTask TaskUnHoldObjToStage(HoldableObject obj) {
        // Drops at the player's own position rather than ahead, and completes once ExeUnHoldObj
        // has been left.
        mObjUnHoldPos = transform.position;
        Sm.Set(this, ExeUnHoldObj);
        await UniTask.WaitWhile(()=>Sm.IsState(this, ExeUnHoldObj));
    }
    // --------------------
    public void UnHoldObjCommon()
    {
        // Only the player's references are cleared; the object itself is not notified.
        mHoldingObject = null;mHoldItemState = PlayerHoldItem.none;
    }
    // --------------------
    public void HoldToMiddle()
    {
        // These only change which Walk/Idle variant CtrlAnim chooses.
        mHoldItemState = PlayerHoldItem.middle;
    }
    // --------------------
    public void HoldToHead()
    {
        mHoldItemState = PlayerHoldItem.head;
    }
    #endregion
    // --------------------
    #region つかむ系
    // --------------------
    public bool IsGrabAny()
    {
        return mGrabObject != null;
    }
    // --------------------
    public bool IsGrabObj(GrabObject grab_object)
    {
        return IsGrabAny() && mGrabObject == grab_object;
    }
    // --------------------
    public bool IsGrabObj<T>() where T : GrabObject
    {
        return IsGrabAny() && mGrabObject is T;
    }
    // --------------------
    public bool IsHoldOrGrabAreaLimited() {
        // True when a wired object is held or the grabbed object cannot leave the area.
        return (IsHoldAny() && mHoldingObject.IsWired()) || (IsGrabAny() && !mGrabObject.IsCanExitArea());
    }

    // --------------------
    private void GrabObj(GrabObject target_grab)
    {
        // Run through Sm.SetTask, so Update reads no input while the approach is in progress.
        Sm.SetTask(this, TaskGrabObj(target_grab));
    }
    // --------------------
    async UniTask TaskGrabObj(GrabObject target_grab)
    {
        // walk makes CtrlAnim play the walk clip during the approach; the walk branch leaves
        // animator speed alone, so the 1.5 set below holds.
        mActionState = PlayerAction.walk;
        // Example: object at 300, mGrabPosition.x 20, lossyScale.x -1: grab_pos -20, so the player
        // faces right and stands at 300 - 20 - anchor local x.
        float grab_pos = target_grab.mGrabPosition.x * target_grab.transform.lossyScale.x;
        bool is_grab_right = grab_pos < 0f;
        float target_pos;
        if (is_grab_right) {
            target_pos = target_grab.transform.position.x + grab_pos - mHoldAnchor.localPosition.x;
        } else {
            target_pos = target_grab.transform.position.x + grab_pos + mHoldAnchor.localPosition.x;
        }
        float diff = target_pos - transform.position.x;
        if (!SoldanexMath.IsNearZero(diff)) {
            LookToDir(diff > 0);
        }
        mAnimator.speed = 1.5f;
        target_grab.StopForGrab();
        // Linear move at 1.5 times walk speed to match the faster clip: 90 units at 150 units/s
        // take 0.6 s.
        await transform.DOMoveX(target_pos, Mathf.Abs(diff) / (GetWalkSpeed() * 1.5f)).SetEase(Ease.Linear).ToAwaiter();
        mAnimator.speed = 1f;
        LookToDir(is_grab_right);
        mGrabObject = target_grab;
        // X is frozen while grabbing; ActionUnGrabObj clears the flag.
        mRigidbody.constraints |= RigidbodyConstraints2D.FreezePositionX;
        mGrabObject.OnGrab(transform);
        mFindArea.TryUnFind(mGrabObject);
        AudioManager.gi().Play2dSe(SeList.player_grab);
        mHoldItemState = PlayerHoldItem.grab;
        Sm.Set(this, ExeIdleGrab);
    }

    // --------------------
    public void StartGrabNow(GrabObject target_grab,bool is_grab_right)
    {
        // Grabs in place with no approach and no X freeze; clearing that flag later in
        // ActionUnGrabObj has no effect when it was never set.
        LookToDir(is_grab_right);
        mGrabObject = target_grab;
        mGrabObject.OnGrab(transform);
        mFindArea.TryUnFind(mGrabObject);
        AudioManager.gi().Play2dSe(SeList.player_grab);
        mHoldItemState = PlayerHoldItem.grab;
        Sm.Set(this, ExeIdleGrab);
    }
    #endregion
    // --------------------
    public void WarpPosition(StageLayer stageLayer, float point)
    {
        // Moves to the layer's walk height and depth and re-enables collider and find area.
        transform.position = new Vector3(point, stageLayer.Y, stageLayer.playerZ);
        ChangeLayer(stageLayer);
    }
    // --------------------
    public void WarpPosition(float point)
    {
        WarpPosition(currentStageLayer, point);
    }
    // --------------------
    public Vector3 GetWalkPosition(float point)
    {
        return new Vector3(point, currentStageLayer.Y, currentStageLayer.playerZ);
    }
    // --------------------
    public float GetWalkPositionY(){
        return currentStageLayer.Y;
    }
    // --------------------
    public float GetWalkPositionZ(){
        return currentStageLayer.playerZ;
    }
    // --------------------
    public void WarpPosition(Vector3 position)
    {
        // Moves only; the current layer, collider and find area are left as they are.
        transform.position = position;
    }
    // --------------------
    public void Init()
    {
        // Sets the static Instance and starts in ExeIdle.
        instance = this;
        Sm.Set(this, ExeIdle);
    }
    // --------------------
    public void InitReset(StageLayer stageLayer, Coordinate coordinate)
    {
        WarpPosition(stageLayer, coordinate.Position.x);
        LookToDir(coordinate.mIsRight);

        currentStageLayer = stageLayer;
    }
    // --------------------
    #region バインド
    // --------------------
    public void StartIdle()
    {
        // Picks the grab idle while grabbing; CtrlAnim runs at once so the idle clip starts this
        // frame rather than next Update.
        if (IsGrabAny()) {
            Sm.Set(this, ExeIdleGrab);
        } else {
            Sm.Set(this, ExeIdle);
        }
        mActionState = PlayerAction.idle;
        StopImpl();
        CtrlAnim();
    }
    // --------------------
    public void StartBind(bool is_stop)
    {
        // With is_stop false the velocity is kept.
        if (is_stop) {
            StopImpl();
        }
        Sm.Set(this, ExeBind);
    }
    // --------------------
    public bool IsBind()
    {
        return Sm.IsState(this, ExeBind);
    }
    // --------------------
    public void DisableAnimator()
    {
        // Logs when called outside bind; default values are written before disabling so the sprite
        // leaves the mid-clip pose.
        if (!Sm.IsState(this, ExeBind)) {
            Debug.LogErrorFormat(this, "BindじゃないのにDisableAnimatorが呼ばれた");
        }
        mAnimator.WriteDefaultValues();
        mAnimator.enabled = false;
    }
    // --------------------
    public void EndBind()
    {
        // Re-enables the animator before idling so CtrlAnim in StartIdle can play.
        mAnimator.enabled = true;
        StartIdle();
    }
    // --------------------
    public async UniTask StartBindWithOnetimeAnim(PlayerAction targetState)
    {
        // Enters bind so no input step overrides the action.
        StopImpl();
        mActionState = targetState;
        Sm.Set(this, ExeBind);
        // One frame passes so CtrlAnim plays the new clip before the end check reads the animator.
        await UniTask.Yield();
        await UniTask.WaitUntil(IsEndOnetimeAnim);
    }
    // --------------------
    public void PlayBindAction(PlayerAction player_action)
    {
        // Only sets the action; the clip changes when CtrlAnim next runs.
        mActionState = player_action;
    }
    #endregion
    // --------------------
    #region Anim アニメンション行動
    // -------------------- アクションボタンを押して起こすアニメ
    public void PlayAnimAction()
    {
        TryHideTips();
        PlayAnimOnetimeCore(PlayerAction.action);
    }
    // -------------------- アクションボタンを押して起こすアニメ
    public void PlayAnimActionFront()
    {
        TryHideTips();
        PlayAnimOnetimeCore(PlayerAction.actionfront);
    }
	
		
	// -------------------- ワンタイムアニメ呼出し
	private void PlayAnimOnetimeCore(PlayerAction anim) {
		// The action is set along with ExeOnetimeAnim, which waits a step before checking the end.
		Sm.Set (this, ExeOnetimeAnim);
		mActionState = anim;
	}
    #endregion
      // --------------------
    // -------------------- 
    public async UniTask HideSpriteFade()
    {
        // Fades shadow from mShadowColor and the sprites from white to clear over 1 s; at t 0.5
        // each sits halfway.
        DOTween.To(t => {
            mShadow.color = Color.Lerp(mShadowColor, Color.clear, t);
            mSprite.color = Color.Lerp(Color.white, Color.clear, t);
            mMoyamoyaSprite.color = Color.Lerp(Color.white, Color.clear, t);
            mMoyamoyaEmissionSprite.color = Color.Lerp(Color.white, Color.clear, t);
        }, 0f, 1f, 1f);
        await SoldanexTime.Wait(1f);

        // After the fade the renderers are disabled; PrewarmForAreaBegin restores colours and
        // enables them.
        mSprite.enabled = false;
        mMoyamoyaSprite.enabled = false;
        mMoyamoyaEmissionSprite.enabled = false;
        mShadow.enabled = false;

    }
    // -------------------- 
    public void PrewarmForAreaBegin()
    {
		StopImpl();
		mActionState = PlayerAction.idle;
        mSprite.color = Color.white;
        mMoyamoyaSprite.color = Color.white;
        mMoyamoyaEmissionSprite.color = Color.white;
        mShadow.color = mShadowColor;
        mSprite.enabled = true;
        mMoyamoyaSprite.enabled = true;
        mMoyamoyaEmissionSprite.enabled = true;
        mShadow.enabled = true;
    }
    // --------------------
    public bool IsMyCollider(Collider2D collider)
    {
        // True for colliders on the player's own transform or the whole-layer area.
        if (collider.transform == transform) {
            return true;
        }
        if (collider == mWholeLayerArea) {
            return true;
        }
        return false;
    }
    // --------------------
    public bool IsTouchCollider(Collider2D collider)
    {
        if (collider.transform == mFindArea.transform) {
            return true;
        }
        return false;
    }
    // -------------------- 
    public async UniTask StartDemoOrPause()
    {
        // Waits for a one-time clip and any running task, then idles without a target unless
        // already bound.
        if (Sm.IsState(this, ExeOnetimeAnim)) {
            await UniTask.WaitWhile(() => Sm.IsState(this, ExeOnetimeAnim));
        }
        if (Sm.IsTask(this)) {
            await Sm.GetTask(this);
        }
        if (!Sm.IsState(this, ExeBind)) {
            ClearTarget();
            StartIdle();
        }
    }
    // --------------------
    public void HideShadow()
    {
        mShadow.enabled = false;
    }
    // --------------------
    public void ShowShadow()
    {
        mShadow.enabled = true;
    }
    // --------------------
    public Vector3 GetFocusPosition()
    {
        return transform.position;
    }
    // --------------------
    public void LookToDir(bool is_right)
    {
        // Facing is the sign of scale x, which IsDirectionRight and IsLookRight read back.
        if (is_right) {
            transform.localScale = new Vector3(1f, 1f, 1f);
        } else {
            transform.localScale = new Vector3(-1f, 1f, 1f);
        }
    }
    // --------------------
    public bool IsLookRight()
    {
        return transform.localScale.x > 0f;
    }
    // --------------------
    public void LookToDir(Vector3 dir)
    {
        // A zero x faces right.
        LookToDir(dir.x >= 0);
    }
    // --------------------
    public bool IsIdle()
    {
        return Sm.IsStateAny(this, ExeIdle);
    }
    // --------------------
    public bool IsWalk()
    {
        // Counts any of the three horizontal walks; ExeWalkY is not included.
        return Sm.IsStateAny(this, ExeWalkX, ExeWalkXGrab, ExeWalkXWired);
    }


    // --------------------
    public void OnWaterStay(float depth_rate)
    {
        // y moves from Back.Y toward Back.Y - 32: rate 0.5 gives Back.Y - 16. Below rate 1 walking
        // plays at 6/7 speed; at 1 the ground becomes Water and speed is 1.
        mWaterDepthRate = depth_rate;
        SoldanexTrans.y(transform, Mathf.Lerp(StageLayer.Back.Y, StageLayer.Back.Y + cWaterOffsetY, mWaterDepthRate));
        mGroundState = mWaterDepthRate < 1f ? PlayerGround.Ground : PlayerGround.Water;
        mAnimator.speed = mWaterDepthRate < 1f ? cInWaterWalkAnimSpeed : 1f;
    }
    // --------------------
    public void OnWaterExit()
    {
        // Resets depth, ground, animator speed and returns y to Back.Y.
        mWaterDepthRate = 0f;
        mGroundState = PlayerGround.Ground;
        mAnimator.speed = 1f;
        SoldanexTrans.y(transform, StageLayer.Back.Y);
    }
    // --------------------
    public void OnExitStageArea()
    {
        // Clears the small land object so drop height returns to the player's y, and empties the
        // find area.
        mSmallLandObj = null;
        mFindArea.ResetFound();
    }
    // ====================
    #region ICharacterActor 実装
    // --------------------
    void ICharacterActor.LookDir(bool is_right)
    {
        LookToDir(is_right);
    }
    // --------------------
    void ICharacterActor.UpdateWalk(float apply_x)
    {
        // Sets x directly, bypassing the rigidbody velocity.
        SoldanexTrans.x(transform, apply_x);
    }
    // --------------------
    void ICharacterActor.UpdateStair(Vector3 apply_pos)
    {
        transform.position = apply_pos;
    }
    // --------------------
    void ICharacterActor.PlayActionIdle()
    {
        mActionState = PlayerAction.idle;
    }
    // --------------------
    void ICharacterActor.PlayActionWalk(float signed_speed)
    {
        // Animator speed follows the given speed against walk speed: 50 at walk 100 gives 0.5; 0
        // gives 1. Non-negative speed faces right.
        mAnimator.speed = signed_speed != 0f ? Mathf.Abs(signed_speed / GetWalkSpeed()) : 1f;
        mActionState = PlayerAction.walk;
        LookToDir(signed_speed >= 0f);
    }

    private void HoldIdleAnim() {
        mActionState = PlayerAction.idle;
    }
    private void HoldWalkAnim() {
        // Speed follows rigidbody x velocity against cWalkSpeed: hurry 115 gives 1.15, a full grab
        // walk 75 gives 0.75.
        mAnimator.speed = mRigidbody.velocity.x != 0 ? Mathf.Abs(mRigidbody.velocity.x / cWalkSpeed) : 1f;
        mActionState = PlayerAction.walk;
    }

        // --------------------
    async UniTask ICharacterActor.PlayAnim(string anim, bool wait_end)
    {
        PlayerAction targetAction;

        // Maps animation names to actions; only these names are accepted.
        if (anim == "Action")
        {
            targetAction = PlayerAction.action;
        }
        else if (anim == "Turn")
        {
            targetAction = PlayerAction.turn;
        }
        else if (anim == "Idle")
        {
            targetAction = PlayerAction.idle;
        }
        else if (anim == "Sitting")
        {
            targetAction = PlayerAction.sitting;
        }
        else if (anim == "GetDown")
        {
            targetAction = PlayerAction.getdown;
        }
        else if (anim == "GetUp")
        {
            targetAction = PlayerAction.getup;
        }
        else if (anim == "Back")
        {
            targetAction = PlayerAction.back;
        }
        else if (anim == "FallOver")
        {
            targetAction = PlayerAction.fallover;
        }
        else if (anim == "FallOverSlow")
        {
            targetAction = PlayerAction.falloverslow;
        }
        else if (anim == "GotoBed")
        {
            targetAction = PlayerAction.gotobed;
        }
        else if (anim == "GotoSleep")
        {
            targetAction = PlayerAction.gotosleep;
        }
        else if (anim == "ActionInBed")
        {
            targetAction = PlayerAction.actioninbed;
        }
        else if (anim == "Sleep")
        {
            targetAction = PlayerAction.sleep;
        }
        else if (anim == "CloseEyes")
        {
            targetAction = PlayerAction.closeeyes;
        }
        else
        {
            // Unknown names log and fall back to action, so the call still plays a clip.
            Debug.LogErrorFormat(this, "Player.PlayAnim dont support anim" + anim);
            targetAction = PlayerAction.action;
        }

        mActionState = targetAction;
        // Two frames pass so CtrlAnim has played the clip before checking whether it is a one-time
        // clip to wait on.
        await UniTask.Yield();
        await UniTask.Yield();
        if (wait_end) {
            if (SoldanexAnim.IsPlayOneTime(mAnimator)) {
                await SoldanexAnim.WaitOneTime(mAnimator);
            }
        }
    }
    // --------------------
    #endregion
    // ====================
    // ====================
    private void CalcAction01(out eActionTips action0, out eActionTips action1)
    {
        // action0 comes from the target, or without one from the held object's action; action1 is
        // UnHold when holding, otherwise UnGrab when grabbing.
        action1 = action0 = eActionTips.None;
        if (mTargetStageObject != null) {
            action0 = mTargetStageObject.GetLockOnActionTips();
        } else {
            if (IsHoldAny() && mHoldingObject != null && mHoldingObject.CanHoldAction) {
                if (mHoldingObject is LaundryBasketHandle) {
                    action0 =  eActionTips.TakeOut;
                } else {
                    action0 = eActionTips.Use;
                }
            }
        }

        if (IsHoldAny()) {
            action1 = eActionTips.UnHold;
            return;

        }
        if (IsGrabAny()) {
            action1 = eActionTips.UnGrab;
        }
    }

    bool IsCanHoldAction() {
        // Follows TryActionUse's order: false when a touch target or a PlaceArea would take the
        // press instead of the held object.
        if (mHoldingObject == null || !mHoldingObject.CanHoldAction) {
            return false;
        }
        if (mTargetStageObject != null) {
            if (mTargetStageObject is TouchObjBase) {
                if (((TouchObjBase)mTargetStageObject).CanTouchWhenHold() || Util.IsInputDebugClear()) {
                    return false;
                } else {
                    return true;
                }
            }else if (mTargetStageObject != null && mTargetStageObject is PlaceArea) {
                return false;
            } else {
                return true;
            }
        } else {
            return true;
        }
    }
    // --------------------
    private void TryKeepShowTips()
    {
        eActionTips action0;
        eActionTips action1;

        // Both tips go to the DoAction and CancelAction buttons.
        CalcAction01(out action0, out action1);
        ActionTipsCtrl.gi().TryKeepShowActionTips(action0, "DoAction", action1, "CancelAction");
    }
    // --------------------
    private void TryHideTips()
    {
        ActionTipsCtrl.gi().TryHideActionTips();
    }
    // --------------------
    public void SetSmallLandObj(CacheBehaviour land_obj)
    {
        // Changes drop height in CalcObjUnholdPos while set.
        mSmallLandObj = land_obj;
    }
    // --------------------
    public void ClearSmallLandObj(CacheBehaviour land_obj)
    {
        mSmallLandObj = null;
    }
    // --------------------
    public bool IsSetSmallLandObj()
    {
        return mSmallLandObj != null;
    }
    // --------------------
    public void FixDepthByArea(StageArea area)
    {
        // Only z changes, to the area's default layer depth.
        SoldanexTrans.z(transform, area.GetDefaultLayer().playerZ);
    }

    Vector3 ITalkHost.GetTalkRoot() {
        return transform.position + Vector3.up * (cGrabWalkSpeed);
    }

    public void ChangeSkinToGhost() {
        // Swaps materials and the animator controller; CtrlAnim plays states by name, so those
        // names resolve against whichever controller is assigned.
        mIsSkinGhost = true;
        mSprite.sharedMaterial = mGhostMaterial;
        mMoyamoyaSprite.sharedMaterial = mGhostMoyamoyaMaterial;
        mAnimator.runtimeAnimatorController = mGhostAnimatorController;
        mEmission.gameObject.SetActive(false);
        mMoyamoyaEmissionSprite.gameObject.SetActive(false);
        HideShadow();
    }
    public bool IsSkinGhost() {
        return mIsSkinGhost;
    }
    /// <summary>
    /// Reverses ChangeSkinToGhost: normal assets, emission sprites and shadow back on.
    /// </summary>
    public void ChangeSkinToNormal() {
        mIsSkinGhost = false;
        mSprite.sharedMaterial = mNormalMaterial;
        mMoyamoyaSprite.sharedMaterial = mNormalMoyamoyaMaterial;
        mAnimator.runtimeAnimatorController = mNormalAnimatorController;
        mEmission.gameObject.SetActive(true);
        mMoyamoyaEmissionSprite.gameObject.SetActive(true);
        ShowShadow();
    }
    // ====================
    // ====================
	public Collider2D GetMyCollider()
	{
		return mCollider;
	}
    public bool IsTargetObject(ActionObjBase action_obj)
    {
        return mTargetStageObject == action_obj;
    }
}
