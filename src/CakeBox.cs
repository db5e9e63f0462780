/*
 * On touch, calls CollectAndReaction and then branches on whether the mother ghost is cleared. If
 * she is not, it starts her clear judgement without waiting for it. If she is, it plays the look
 * demo as a balloon.
 */
using UniRx.Async;
using UnityEngine;

public class CakeBox : TouchCollectObjBase
{
	public GhostMother mMother;
	public Ghost mFriendD;
	[SerializeField]
	[Child("CakeBoxHold", true)]
	private CakeBoxHold mCakeBoxHold;
	public SceneDemo mLookDemo;
	//-------------------------------------------------
	//
	//-------------------------------------------------
	public override void DoTouchAction()
	{
		if(!mMother.IsCleared())
		{
			mMother.StartClearJudge().Forget();
            CollectAndReaction();
        }
		else
		{
			CollectAndReaction();
			mLookDemo.StartDemo(NovelViewType.Balloon);
        }
    }
}
