/*
 * Bed whose touch starts the end demo as a balloon without waiting for it; its sprite list is
 * passed to InitTween in Awake.
 */
using UniRx.Async;
using UnityEngine;

public class HouseAQteBed : TouchObjBase
{
	public SpriteRenderer[] mTweenSprites; // from inspecter
	public SceneDemo mDemoEnd;
	
    protected override void Awake()
	{
		InitTween(mTweenSprites);
		needLamp = false;
    }

	public override void DoTouchAction()
	{
		mDemoEnd.StartDemo(NovelViewType.Balloon).Forget();
    }
}
