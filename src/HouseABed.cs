/*
 * Bed that can be locked on only after EnableUse, which also shows a Sleep action guide. Touching
 * it starts a scene demo, plays mDead2Demo and then calls DeadLevel, awaiting each step in turn.
 */
using UniRx.Async;
using UnityEngine;

public class HouseABed : TouchObjBase, IUseStartDemo
{
	public SpriteRenderer[] mTweenSprites; // from inspecter
	public SceneDemo mDead2Demo;

	/// <summary>
	/// False by default, so the bed rejects lock-on until EnableUse runs.
	/// </summary>
	private bool mIsCanUse;

    protected override void Awake()
	{
		InitTween(mTweenSprites);
		needLamp = false;
    }

	public override bool CanLockOn()
	{
		return base.CanLockOn() && mIsCanUse;
	}

    //-------------------------------------------------
    // 
    //-------------------------------------------------
    public override void DoTouchAction()
    {
        Dead().Forget();
    }

	//-------------------------------------------------
	//
	//-------------------------------------------------
	private async UniTask Dead()
	{
        await GameScene.Instance.StartDemo(this);
		await mDead2Demo.StartDemo(NovelViewType.Balloon);
		await GameScene.Instance.DeadLevel();
    }

	public Object GetContext()
	{
		return this;
	}

	public void EnableUse()
	{
		mIsCanUse = true;
		ActionGuideCtrl.gi().ShowGuide(this, eActionTips.Sleep);
	}
}
