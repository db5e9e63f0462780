/*
 * Watches a set of dust points. Once enough of them are cleaned, it plays a clear demo once and
 * then ends the twinkle on each point. CleanAllDust can instead force-clean the points one by one.
 */
using UnityEngine;
using System.Linq;
using UniRx.Async;
public class DustArea : CacheBehaviour {
	public GameObject mDustPointPrefab;
	[SerializeField]
	Transform mDustHolder = null;
	const float cRequireCleanRate = 0.88f;
	[SerializeField]
	DustPoint[] mDustPoints = null;
	bool mIsAreaCleaned = false;
	public SceneDemo mClearDemo = null;
	void Update() {
		if( mIsAreaCleaned || !SingletonMonoBehaviour<GameScene>.Instance.IsPlayable() ) return;
		var remained = mDustPoints.Sum(x => x.GetLife());
		var length = mDustPoints.Length;
		// Each point's life is 0 or 1, so length minus the summed life counts cleaned points. With
		// 25 points the threshold is (int)(25 * 0.88) = 22 cleaned.
		if( length - remained < (int)(length * cRequireCleanRate) ) return;

		Clear().Forget();
	}
	async UniTask Clear() {
		// Set before awaiting so that Update cannot start a second Clear while the demo plays.
		mIsAreaCleaned = true;
		await mClearDemo.StartDemo(NovelViewType.Balloon);
		EndTwinkle();
	}
	public bool IsAreaCleaned() {
		return mIsAreaCleaned;
	}
	public async UniTask CleanAllDust() {
		foreach( var dust in mDustPoints ) {
			if( dust.CleanForce() ) {
				// Only points that were still dirty add a random pause, which staggers their
				// twinkles.
				await KuuTime.Wait(Random.Range(0.05f, 0.2f));
			}
		}
	}
	public void EndTwinkle() {
		foreach( var dust in mDustPoints ) {
			dust.EndTwinkle();
		}
	}
}
