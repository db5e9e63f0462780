/*
 * Child stamp ghost that clears when the player is near and holds a StampCard that reports
 * completion, or by the debug input. Its clear action runs together with the mother's clear. Its
 * idle lines alternate between itself and the mother according to mTalker, whose entries match
 * mSelfTalkDefalts by index.
 */
using UnityEngine;
using UniRx.Async;

public class GhostStamp : Ghost
{
  public GhostStampMother mMother;
  public eGhostStampTalker[] mTalker;

  //---

  protected override void Update()
  {
    base.Update();


    if (!IsCanAction())
      return;


    if (
      (Util.IsInputDebugClear() && GhostUtil.CalcIsPlayerNear(this))
      ||
      (GhostUtil.CalcIsItemBring<StampCard>(this)
       && Player.Instance.GetHoldObj<StampCard>().IsStampCompleted())
    )
    {
      Clear().Forget();
    }
  }

  public override async UniTask Clear()
  {
    await base.Clear();
  }
  protected override async UniTask StartClearAction()
  {
    await UniTask.WhenAll(
      base.StartClearAction(),
      mMother.ClearWithOther()
    );
  }

  protected override void TryStartSelfTalk()
  {
    if (IsSoonFromLastTalk())
      return;

    if (!GhostUtil.CalcIsPlayerNear(this))
      return;

    // A missing or empty default list means no talk at all, not even reaction talk.
    if (mSelfTalkDefalts == null || mSelfTalkDefalts.Length == 0)
      return;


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

    //返事をする
    var isTalkStarted = false;
    //親子
    if (mTalker[mSelfTalkDefaultIdx] == eGhostStampTalker.This)
    {
      isTalkStarted = StartTalk(mSelfTalkDefalts[mSelfTalkDefaultIdx]);
    }
    //ママさん
    else
    {
      isTalkStarted = mMother.StartTalkWithChild(mSelfTalkDefalts[mSelfTalkDefaultIdx]);
    }

    //成功したら次へ
    if (isTalkStarted)
    {
      // The index moves only when a line started and wraps after the last; with 3 lines, index 2
      // goes back to 0.
      mSelfTalkDefaultIdx = KuuMath.Mod(mSelfTalkDefaultIdx + 1, mSelfTalkDefalts.Length);
    }
  }

}
