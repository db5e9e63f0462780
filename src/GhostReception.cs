/*
 * Reception ghost run by a state machine whose states are the Exe methods. It sits at reception
 * until the player brings the coaster parts, then stands by a step ladder at the last of
 * mMoveAnchors. Each call to TryCallToPoint makes it slide with the ladder to a damaged spot,
 * climb up and repair it with the next fix talk. After the last entry of mFixTalks it walks the
 * ladder back, climbs down and plays the completion demo, then waits for the ball, which clears
 * it. Init resumes at the state that matches the cleared flag or the saved stage progress.
 */
using System;
using UnityEngine;
using UniRx.Async;

public class GhostReception : Ghost, IUseSm
{
  //---

  public Vector3 mLadderClimbOffset;
  /// <summary>
  /// Subtracted from the fix anchor's position to get the ghost's target x and y, so the repair
  /// point lines up with that anchor.
  /// </summary>
  public Vector3 mFixLocalPos;
  /// <summary>
  /// The last anchor is used as the step ladder, and the BallCoaster is looked up from that
  /// anchor's parent.
  /// </summary>
  public Transform[] mMoveAnchors;

  public SceneDemo mDemoCoasterParts;
  public GateController mGateCoasterParts;
  public HoldableObject mCoasterParts;
  public HoldableObject mBallCoasterBall;
  public TextAsset[] mFixTalks;
  public SceneDemo mDemoFixComplete;
  public Transform mWaitBallAnchor;
  [SerializeField][Me] SmKeeperObj mSm;


  private int mMoveIdx;
  private BallCoaster mCoaster;
  /// <summary>
  /// Index into mFixTalks for the next repair; the repair at the last index ends the sequence.
  /// </summary>
  private int mFixIdx;
  private Transform mFixAnchor;
  private Transform mStepLadder;
  /// <summary>
  /// World x of the ladder at Init, which the ghost walks the ladder back to after all repairs.
  /// </summary>
  private float mStepLadderInitialX;

  //---

  public TextAsset[] mSelfTalkWaitRepairs;
  private int mSelfTalkWaitRepairIdx;
  public TextAsset[] mSelfTalkWaitBalls;
  private int mSelfTalkWaitBallIdx;


  //---

  const float cClimbSpeed = 30;

  //---

  public override void Init()
  {
    base.Init();

    var anchor = mMoveAnchors[mMoveAnchors.Length - 1];
    var coaster = KuuComp.TryGet<BallCoaster>(this, anchor.transform.parent);

    //---

    mCoaster = coaster;
    mStepLadder = anchor;
    mStepLadderInitialX = mStepLadder.transform.position.x;

    //---


    if (mIsCleared)
    {
      Sm.Set(this, ExeCleared);

      mCoasterParts.gameObject.SetActive(false);
      mBallCoasterBall.gameObject.SetActive(false);
      mCoaster.Init();
      return;
    }

    // Progress checks go from latest to earliest, so a save with both steps done resumes at
    // waiting for the ball.
    if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Museum_ReceptionFixAll))
    {
      Sm.Set(this, ExeWaitBall);

      WarpToWaitBall();

      mCoasterParts.gameObject.SetActive(false);
      mCoaster.Init();
      return;
    }
    if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Museum_ReceptionGiveCoasterParts))
    {
      Sm.Set(this, ExeIdleLadder);

      WarpToLadderIdle();

      mCoasterParts.gameObject.SetActive(false);
      mCoaster.Init();
      return;
    }

    Sm.Set(this, ExeIdleReception);


    mCoaster.Init();
  }

  protected override void Update()
  {
    if (!GameScene.Instance.IsPlayable()) return;
    
    Sm.Update(this);
  }
  public SmKeeper GetSmKeeper()
  {
    return mSm.Get;
  }

  void ExeIdleReception()
  {
    if (Sm.IsFirstStep(this))
    {
      mAnim.Play("Sitting");
    }

    // The base update runs only in states that call it; the sliding, climbing and repairing states
    // skip it.
    base.Update();

    if (GhostUtil.CalcIsItemBring(this, mCoasterParts))
    {
      Sm.SetTask(this, TaskDemoCoasterParts());
    }
  }

  async UniTask TaskDemoCoasterParts()
  {
    await GameScene.Instance.StartDemo(this, true);

    Player.Instance.UnHoldObj(mCoasterParts);
    mCoasterParts.gameObject.SetActive(false);

    await mDemoCoasterParts.StartDemo(NovelViewType.Balloon);

    await mGateCoasterParts.ActivateAsync();

    // The ghost vanishes and is warped to the ladder, and its fade-in is not awaited, so the demo
    // ends while it reappears.
    await DisappearTs();

    WarpToLadderIdle();
    AppearTs().Forget();

    await GameScene.Instance.EndDemo(this);

    TryProgressThisGhost(1);
    // Saving this progress lets Init resume at the ladder after a reload.
    GameScene.Instance.ClearProgressEnum(StageProgress.Museum_ReceptionGiveCoasterParts);

    Sm.Set(this, ExeIdleLadder);
  }
  public void WarpToLadderIdle()
  {
    // The offset is applied in the ladder's local space, so the standing point follows the
    // ladder's position, rotation and scale.
    Vector3 goal_pos = mStepLadder.TransformPoint(mLadderClimbOffset);

    ActorUtil.ChangeAreaDirect(transform, StageArea.FindInParent(mStepLadder), goal_pos);

    ((ICharacterActor)this).LookDir(false);
  }
  public void WarpToWaitBall()
  {
    Vector3 goal_pos = mWaitBallAnchor.position;

    ActorUtil.ChangeAreaDirect(transform, StageArea.FindInParent(mWaitBallAnchor), goal_pos);

    ((ICharacterActor)this).LookDir(false);
  }

  void ExeIdleLadder()
  {
    if (Sm.IsFirstStep(this))
    {
      mAnim.Play("IdleRepair");
    }

    base.Update();
  }

  void ExeMoveToFixX()
  {
    if (Sm.IsFirstStep(this))
    {
      mAnim.Play("Slide");

      TryProgressThisGhost(2);
    }
    if (!IsExistAndNotCleared())
      return;

    // Example: a fix anchor at x 10 with mFixLocalPos.x 1.5 gives a target x of 8.5.
    var walk_to_x = mFixAnchor.position.x - mFixLocalPos.x;
    CtrlLadderWalkToPos(walk_to_x);


    // With a climb offset x of 0.5 and the ghost at 8.5, the ladder moves to 8.0, so the ghost
    // stays at the same point on it.
    KuuTrans.x(mStepLadder, transform.position.x + -mLadderClimbOffset.x);


    // The climb starts only when x is within 0.0001 of the target.
    if (KuuMath.IsNear(transform.position.x, walk_to_x, 0.0001f))
    {
      Sm.Set(this, ExeMoveToFixY);
    }
  }
  /// <summary>
  /// Walks at speed 50 and keeps lamp-based visibility and fade alpha updated on each call.
  /// </summary>
  void CtrlLadderWalkToPos(float walk_to_x)
  {
    CtrlVisibleWithLamp();
    CtrlAlpha();

    ActorUtil.CtrlWalkToTarget(this, walk_to_x, 50);

  }

  void ExeMoveToFixY()
  {
    if (Sm.IsFirstStep(this))
    {
      mAnim.Play("Climb");
      // The first step only starts the climb animation, and climbing begins on the next update.
      return;
    }

    if (!IsExistAndNotCleared())
      return;

    var goal_y = mFixAnchor.position.y - mFixLocalPos.y;

    CtrlClimbToPos(goal_y);


    if (KuuMath.IsNear(transform.position.y, goal_y, 0.0001f))
    {
      Sm.Set(this, ExeFixNow);
    }
  }
  void ExeFixNow()
  {
    if (Sm.IsFirstStep(this))
    {
      StartTalk(mFixTalks[mFixIdx]);

      mAnim.Play("Repair");
      return;
    }

    // The damage at mFixAnchor is fixed only after the fix talk has ended and the Repair animation
    // has finished.
    if (IsCurrentSelfTalking())
      return;

    if (KuuAnim.IsEndAnim(mAnim, "Repair"))
    {
      mCoaster.FixDamage(mFixAnchor);

      // Only the repair at the last index starts the completion demo, and only while the scene is
      // playable; otherwise the index moves on and the ghost idles on the ladder until the next
      // call.
      if (mFixIdx == mFixTalks.Length - 1)
      {
        if (GameScene.Instance.IsPlayable())
        {
          StartDemoFixComplete().Forget();
        }
      }
      else
      {
        mFixIdx++;

        Sm.Set(this, ExeIdleLadder);
      }
    }
  }
  async UniTask StartDemoFixComplete()
  {
    // The walk back is set as the state before the demo starts, so the loops below find it already
    // current.
    Sm.Set(this, ExeBackToInitialX);

    await GameScene.Instance.StartDemo(this, true);



    // The camera follows the ghost and settles before the walk back is shown.
    SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(
      new LitTransTarget(transform));
    await SingletonBehaviourInScene<MainCamera>.gi().poser.WaitForStable();


    // This loop steps the state machine once per frame until ExeBackToInitialX hands over to
    // getting off the ladder.
    while (Sm.IsStateAny(this, ExeBackToInitialX))
    {
      Sm.Update(this);

      await UniTask.Yield(PlayerLoopTiming.Update);
    }

    Sm.Set(this, ExeGetOffLadder);

    while (Sm.IsStateAny(this, ExeGetOffLadder))
    {
      Sm.Update(this);

      await UniTask.Yield(PlayerLoopTiming.Update);
    }
  }
  /// <summary>
  /// はしごの初期位置に戻る
  /// </summary>
  void ExeBackToInitialX()
  {
    if (!IsExistAndNotCleared())
      return;

    var walk_to_x = mStepLadderInitialX;
    CtrlLadderWalkToPos(walk_to_x);

    KuuTrans.x(mStepLadder, transform.position.x + -mLadderClimbOffset.x);

    if (KuuMath.IsNear(transform.position.x, walk_to_x, 0.0001f))
    {
      Sm.Set(this, ExeGetOffLadder);
    }
  }
  void ExeGetOffLadder()
  {
    if (Sm.IsFirstStep(this))
    {
      mAnim.Play("Climb");
      return;
    }
    if (!IsExistAndNotCleared())
      return;

    // The target is 2 units below the ladder's origin in world space.
    var goal_y = mStepLadder.TransformPoint(Vector3.zero).y - 2f;
    CtrlClimbToPos(goal_y);


    if (KuuMath.IsNear(transform.position.y, goal_y, 0.0001f))
    {
      mAnim.Play("Idle");

      Sm.SetTask(this, TaskDemoFixComplete());
    }
  }
  async UniTask TaskDemoFixComplete()
  {
    await mDemoFixComplete.StartDemo(NovelViewType.Balloon);

    // Saving fix-all progress before the demo ends lets Init resume at waiting for the ball.
    GameScene.Instance.ClearProgressEnum(StageProgress.Museum_ReceptionFixAll);

    await GameScene.Instance.EndDemo(this);

    Sm.Set(this, ExeWaitBall);
  }

  void ExeWaitBall()
  {
    if (Sm.IsFirstStep(this))
    {
      mAnim.Play("Idle");
    }

    if (!IsExistAndNotCleared())
      return;

    base.Update();


    //ディバッグまたは、球を持って近づくとclear
    if (
      (Util.IsInputDebugClear() && GhostUtil.CalcIsPlayerNear(this))
      || GhostUtil.CalcIsItemBring(this, mBallCoasterBall)
      )
    {
      Clear();
    }
  }

  public override async UniTask Clear()
  {
    // The ball is taken from the player and hidden and the state is set to cleared before the base
    // clear runs inside the demo; afterwards the camera follows the player again.
    await GameScene.Instance.StartDemo(this, true);

    Player.Instance.UnHoldObj(mBallCoasterBall);
    mBallCoasterBall.gameObject.SetActive(false);

    Sm.Set(this, ExeCleared);

    await base.Clear();


    await GameScene.Instance.EndDemo(this);

    SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(Player.Instance);
  }

  /// <summary>
  /// ディモ用
  /// </summary>
  /// <returns></returns>
  public async UniTask StartBallCoasterForDemo()
  {
    // Waits both before and after starting the ball flow, so a demo awaiting this method lasts
    // past the run.
    mAnim.Play("ActionBack");

    ((ICharacterActor)this).LookDir(false);

    await KuuTime.Wait(1);
    mCoaster.StartBallFlow();

    await KuuTime.Wait(4);
  }
  void ExeCleared()
  {
    base.Update();
  }


  //---

  public void TryCallToPoint(Transform fix_anchor)
  {
    // A call is ignored unless the ghost idles on the ladder, so a call during a move or a repair
    // neither changes the target nor restarts the sequence.
    if (!Sm.IsState(this, ExeIdleLadder))
      return;

    mFixAnchor = fix_anchor;
    Sm.Set(this, ExeMoveToFixX);
  }

  //---

  public bool IsIdleReception()
  {
    return Sm.IsState(this, ExeIdleReception);
  }
  public bool IsIdleLadder()
  {
    return Sm.IsState(this, ExeIdleLadder);
  }
  public bool IsWaitBall()
  {
    return Sm.IsState(this, ExeWaitBall);
  }


  //---

  protected override void TryStartSelfTalk()
  {
    if (IsSoonFromLastTalk())
      return;

    if (!GhostUtil.CalcIsPlayerNear(this))
      return;


    // Reaction talk for a held item comes first and the first matching item wins; the method
    // returns after it even when that talk could not start.
    for (int i = 0; i < mReactionItems.Length; ++i)
    {
      if (Player.Instance.IsHoldObj(mReactionItems[i]))
      {
        if (StartTalk(mReactionSelfTalks[i]))
        {
          TryUnlockReactionAchievement(i);
        }

        return;
      }
    }



    // Otherwise the line set is chosen by state: reception, ladder idle or waiting for the ball,
    // and any other state says nothing. A started line advances that set's index and reports
    // progress 0, 2 or 3.
    if (Sm.IsState(this, ExeIdleReception))
    {
      if (TryStartSelfTalkAndGoNext(mSelfTalkDefalts, ref mSelfTalkDefaultIdx))
      {
        TryProgressThisGhost(0);
        return;
      }
    }
    else if (Sm.IsState(this, ExeIdleLadder))
    {
      if (TryStartSelfTalkAndGoNext(mSelfTalkWaitRepairs, ref mSelfTalkWaitRepairIdx))
      {
        TryProgressThisGhost(2);
        return;
      }
    }
    else if (Sm.IsState(this, ExeWaitBall))
    {
      if (TryStartSelfTalkAndGoNext(mSelfTalkWaitBalls, ref mSelfTalkWaitBallIdx))
      {
        TryProgressThisGhost(3);
        return;
      }
    }
  }

}
