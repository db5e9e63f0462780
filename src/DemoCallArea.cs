/*
 * Plays a balloon-style demo when the player comes near, then clears a stage progress. Init marks
 * the demo as played up front when that progress is already done.
 */
using UnityEngine;
using UniRx.Async;
public class DemoCallArea : CacheBehaviour {
	public SceneDemo mDemo = null;
	[EnumString(typeof(StageProgress))]
	public string mClearedProgress = null;
	public void Init() {
		if( SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearedProgress) ) {
			mDemo.KillAndFlagPlayed();
		}
	}
	void Update() {
		// Nothing happens outside playable scene state, after the demo has played, or while the
		// player is out of range.
		if( !SingletonMonoBehaviour<GameScene>.Instance.IsPlayable() ) return;
		if( mDemo.IsPlayed() ) return;
		if( !GhostUtil.CalcIsPlayerNear(this) ) return;

		CallDemo().Forget();
	}
	async UniTask CallDemo() {
		await mDemo.StartDemo(NovelViewType.Balloon);
		// Progress is cleared only after the demo has finished, and only if the string is a valid
		// progress.
		if( StageInfo.IsValidProgress(mClearedProgress) ) {
			SingletonMonoBehaviour<GameScene>.Instance.ClearProgress(mClearedProgress);
		}
	}
}
