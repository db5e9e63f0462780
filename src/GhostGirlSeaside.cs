/// <summary>
/// Ghost cleared when the player comes near: clearing runs a demo, records progress, marks it
/// cleared and makes it disappear, plays the clear action, activates OpenGate, then ends the demo
/// and returns the camera to following the player.
/// </summary>
public class GhostGirlSeaside : Ghost
{
	protected override  void Update()
	{
		base.Update();
		if (!IsCanAction())
		{
			return;
		}
		// 目的地に着いたら終わり
		if (GhostUtil.CalcIsPlayerNear(this))
		{
			Clear();
		}
	}

	// クリア
	public override async UniRx.Async.UniTask Clear()
	{
		await GameScene.Instance.StartDemo(this, true);
		await mClearDemo.StartDemo(NovelViewType.Balloon);

		GameScene.Instance.ClearProgress(mClearedProgress);
		TryProgressThisGhost(mClearedGhostProgress);

		mIsCleared = true;
		Disappear();
		await StartClearAction();

		await OpenGate.ActivateAsync();

		// ゲーム中に戻す
		await GameScene.Instance.EndDemo(this);

		// カメラを切り替える
		MainCamera.gi().poser.StartFollow2d(Player.Instance);
		await MainCamera.gi().poser.WaitForStable();
		MainCamera.gi().poser.ClearTempCamera();
	}
}
