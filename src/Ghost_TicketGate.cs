/*
 * Ticket gate ghost that clears when the player is near and holds the IC card while the ticket
 * machine is charged, or by the debug input. Before that, coming near plays a meet demo once and
 * saves the meeting as stage progress. On later loads Init moves the ghost straight to
 * mMoveToAnchor and the demo is not played again.
 */
using UnityEngine;
using UniRx.Async;


public class Ghost_TicketGate : Ghost
{
  public SceneDemo mMeetDemo;
  public HoldableObject mIcCard;
  public TicketMachine mMachine;
  public SimpleAnchor mMoveToAnchor;

  //---

  private bool mIsMeeted;


  public override void Init()
  {
    base.Init();

    if (mIsCleared)
      return;

    if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Station_MeetTicketGate))
    {
      mIsMeeted = true;
      transform.position = mMoveToAnchor.transform.position;
    }
  }

  protected override void Update()
  {
    base.Update();

    if (!IsCanAction())
      return;


    if (
      (Util.IsInputDebugClear() && GhostUtil.CalcIsPlayerNear(this))
      ||
      (GhostUtil.CalcIsItemBring(this, mIcCard) && mMachine.IsCharged())
    )
    {
      Clear();
    }


    //---


    CtrlMeetDemo();
  }


  bool CtrlMeetDemo()
  {
    if (mMeetDemo != null && !mMeetDemo.IsPlayed() && !mIsMeeted)
    {
      if (GhostUtil.CalcIsPlayerNear(this))
      {
        OnTriggerEnterPlayer();
      }

      return true;
    }

    return false;
  }

  public override void OnTriggerEnterPlayer()
  {
    if (!IsCanAction())
      return;

    if (mMeetDemo != null && !mMeetDemo.IsPlayed())
    {
      if (mMeetDemo.IsPlayed())
        return;

      // The flag and the saved progress are set before the demo starts, so CtrlMeetDemo does not
      // start it again on the next frame.
      mIsMeeted = true;
      GameScene.Instance.ClearProgressEnum(StageProgress.Station_MeetTicketGate);
      mMeetDemo.StartDemo(NovelViewType.Balloon);
      TryFindThisGhost();

      return;
    }
  }
}
