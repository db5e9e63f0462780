/*
 * Ghost that plays its meet demo in a balloon view the first time the player comes near and marks
 * itself found; with mNeedClearSe false, the clear sound is -1 cast to SeList.
 */
using UnityEngine;
using UniRx.Async;

public class GhostWithMeetDemo : Ghost
{
  //---

  public SceneDemo mMeetDemo;
  [SerializeField] bool mNeedClearSe = true;

  //---
  protected override SeList ClearSe
  {
    get
    {
      if (!mNeedClearSe)
        return (SeList)(-1);

      return SeList.Gen_ClearCharacter;
    }
  }

  //---

  protected override void Update()
  {
    base.Update();


    if (!IsCanAction())
      return;

    // Once the demo reports played, the proximity check stops running.
    if (mMeetDemo == null || mMeetDemo.IsPlayed())
      return;


    if (GhostUtil.CalcIsPlayerNear(this))
    {
      mMeetDemo.StartDemo(NovelViewType.Balloon).Forget();
      TryFindThisGhost();
    }


  }
}
