/*
 * Makes its parent ghost follow the player's trail, aiming at the trail point mChaseTimeDiff
 * behind as given by mTrailer. It switches between walking and idling by whether its x is within
 * 0.0001 of that point. The walk animation keeps playing until the speed has been zero for
 * cKeepWalkAnimTime, so short stops do not flicker to idle. The state machine steps only when the
 * owner calls MyUpdate.
 */
using UnityEngine;
using UniRx.Async;

public class GhostStateChase : CacheBehaviour, IUseSm
{
  const float cChaseSpeed = 90f;
  const float cKeepWalkAnimTime = 0.2f;


  public PlayerTrailer mTrailer;

  //---

  [SerializeField][Me] SmKeeperObj mSm;
  [SerializeField][Parent] GhostBase mHost;
  //---

  private ICharacterActor mHostChar;

  public float mChaseTimeDiff = 1;
  /// <summary>
  /// Starts high so the first update already plays idle.
  /// </summary>
  private float mNoSpeedTime = 100;
  /// <summary>
  /// Speed from the last moving frame, reused for the walk animation during the short hold.
  /// </summary>
  private float mLastSpeed;

  //---

  public SmKeeper GetSmKeeper()
  {
    return mSm.Get;
  }

  void Awake()
  {
    Sm.Set(this, ExeChaseIdle);
  }

  public void MyUpdate()
  {
    Sm.Update(this);
  }
  void ExeChaseWalk()
  {
    Vector3 trail_pos = mTrailer.GetTrailPosition(mChaseTimeDiff);

    var spd = ActorUtil.CtrlWalkToTarget(mHost, trail_pos.x, cChaseSpeed);

    CtrlAnim(spd);


    if (IsReachToPos(trail_pos))
    {
      Sm.Set(this, ExeChaseIdle);
      return;
    }
  }
  void ExeChaseIdle()
  {
    Vector3 trail_pos = mTrailer.GetTrailPosition(mChaseTimeDiff);

    CtrlAnim(0);

    if (!IsReachToPos(trail_pos))
    {
      Sm.Set(this, ExeChaseWalk);
      return;
    }
  }

  void CtrlAnim(float spd)
  {
    if (spd != 0)
    {
      mNoSpeedTime = 0f;
      mLastSpeed = spd;
    }
    else
    {
      mNoSpeedTime += KuuTime.Dt;
    }

    var host = mHost as ICharacterActor;
    if (mNoSpeedTime >= cKeepWalkAnimTime)
    {
      host.PlayActionIdle();
    }
    else
    {
      host.PlayActionWalk(mLastSpeed);
    }
  }




  protected bool IsReachToPos(Vector3 position)
  {
    // Only x is compared, so height differences are ignored.
    return KuuVec.IsNearX(transform.position, position, 0.0001f);
  }
}
