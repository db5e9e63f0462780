/*
 * Ghost that clears when its wanted item is brought in front of it; its opening plays an appear
 * demo and does not call the base Open.
 */
using UniRx.Async;
using System;

public class GhostFriendD : GhostWithMeetDemo
{
	public HoldableObject mWantItem;
	public SceneDemo mAppearDemo;

	protected override void Update()
	{
		base.Update();

		if (!IsCanAction())
		{
			return;
		}

		// 必要なものが目の前に来たら
		if (GhostUtil.CalcIsItemBring(this, mWantItem))
		{
			Clear().Forget();
		}
	}

	public override async UniTask Open()
	{
		await mAppearDemo.StartDemo(NovelViewType.Balloon);
	}
}
