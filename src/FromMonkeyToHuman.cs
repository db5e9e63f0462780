/*
 * A gate whose opening brightens an earth model's emission and starts an announcement sound. It
 * then visits three human figures in turn: the camera moves to each, its dots play, and the figure
 * plays its appear clip. Finally it starts a ghost moving and sets the dots to a lit idle. When
 * the sound ends, Update returns the dots to idle and dims the earth again. The NoReaction
 * variants jump straight to the closed or open look by posing each figure at the start or end of
 * its appear clip and leaving its animator disabled.
 */
using UnityEngine;
using DG.Tweening;
using KuuGame.GamePlayer;
using UniRx.Async;
public class FromMonkeyToHuman : GateBase {
    [SerializeField]
    [Child("HumanAustraloid", true)]
    Animator mAustraloid = null;
    [SerializeField]
    [Child("HumanMongoloid", true)]
    Animator mMongoloid = null;
    [SerializeField]
    [Child("HumanCaucasian", true)]
    Animator mCaucasian = null;
	[SerializeField]
	[Child("DotsToAustraloid", true)]
	Animator mDotsAustraloid = null;
	[SerializeField]
	[Child("DotsToMongoloid", true)]
	Animator mDotsMongoloid = null;
	[SerializeField]
	[Child("DotsToCaucasian", true)]
	Animator mDotsCaucasian = null;
	public GhostMuseumMove2f mCallGhost = null;
    public MeshRenderer mEarthMesh = null;
    Material mEarthMaterial = null; 
    public float mEarthEmissionBright = 0;
    public float mEarthEmissionDark = 0;
    [SerializeField]
    [Child("AnnounceSound", true)]
    AudioSource mAnnounceSound = null;
    bool mIsPlayAnnounce = false;
    bool mIsOpen = false;

    void Awake() {
        // The material is copied so that emission changes apply to this renderer's own material.
        mEarthMaterial = new Material(mEarthMesh.material);
        mEarthMesh.material = mEarthMaterial;
        mEarthMesh.material.SetFloat("_Emission", mEarthEmissionDark);
    }
    public override UniTask Close() {
        return default(UniTask);
    }
    public override void CloseNoReaction() {
        mIsOpen = false;
        Hide(mAustraloid);
        Hide(mMongoloid);
        Hide(mCaucasian);
    }
    /// <summary>
    /// Sampling frame 0 of Appear and then disabling the animator freezes the figure in its
    /// pre-appear pose.
    /// </summary>
    void Hide(Animator human_anim) {
        human_anim.Play("Appear");
        human_anim.Update(0);
        human_anim.enabled = false;
    }
    /// <summary>
    /// Samples the clip's full length instead, which freezes the figure fully shown.
    /// </summary>
    void Show(Animator human_anim) {
        human_anim.Play("Appear");
        AnimationClip clip = KuuAnim.FindClip(human_anim, "Appear");
        human_anim.Update(clip.length);
        human_anim.enabled = false;
    }
    public override bool IsOpen() {
        return mIsOpen;
    }
    public override async UniTask Open() {
        mIsOpen = true;
		AudioManager.gi().Play3dSe(SeList.SubmarineDimentionSwitch1, transform.position, 1.0f);
		await Task.ForNrm(1f,
			(t) => {
				mEarthMesh.material.SetFloat("_Emission", Mathf.Lerp(mEarthEmissionDark, mEarthEmissionBright, t));
			});

		// --- 扉開く
		// 演出をオンにする
		mAnnounceSound.Play();

		await AppearHuman(mAustraloid, mDotsAustraloid, 2f);
		await AppearHuman(mMongoloid, mDotsMongoloid, 2f);
		await AppearHuman(mCaucasian, mDotsCaucasian, 1.5f);

		// ゴーストを呼び出す
		mCallGhost.StartMove();

		mDotsAustraloid.Play("IdleOn");
		mDotsMongoloid.Play("IdleOn");
		mDotsCaucasian.Play("IdleOn");

		// From here, Update polls until the announcement sound stops.
		mIsPlayAnnounce = true;
    }
    void Update() {
		if( !mIsPlayAnnounce ) return;
		// SE が終わったら
		if( mAnnounceSound.isPlaying ) return;

		// 演出をオフにする
		DeactivateAsync().Forget();
    }
	async UniTask DeactivateAsync() {
		// Cleared first so that Update starts this only once.
		mIsPlayAnnounce = false;
		mDotsAustraloid.Play("Idle");
		mDotsMongoloid.Play("Idle");
		mDotsCaucasian.Play("Idle");
		AudioManager.gi().Play3dSe(SeList.BalloonDeflation, transform.position, 1.0f);
		// 地球の発光をおさえてゆく
		await Task.ForNrm(1f,
			(t) => {
				// Using 1 - t runs the same lerp backward, from bright to dark.
				mEarthMesh.material.SetFloat("_Emission", Mathf.Lerp(mEarthEmissionDark, mEarthEmissionBright, 1 - t));
			});
	}

	async UniTask AppearHuman(Animator human_anim, Animator dots_anim, float time_dots_look) {
		// カメラで追う
		Transform target_human_trans = human_anim.transform;
		SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(new LitTransTarget(target_human_trans));
		// The dots start only after the camera has settled on the figure.
		await SingletonBehaviourInScene<MainCamera>.gi().poser.WaitForStable();

		// 人類出現演出
			dots_anim.Play("Start");
			// 一定時間待つ
			await KuuTime.Wait(time_dots_look);

			// 出現アニメ再生
			human_anim.enabled = true;
			// アニメ終了待ち
			await KuuAnim.WaitAnim(human_anim, "Appear");
			// Animator をとめる
			human_anim.enabled = false;
			await KuuTime.Wait(0.5f);
	}
    public override void OpenNoReaction() {
        mIsOpen = true;
        Show(mAustraloid);
        Show(mMongoloid);
        Show(mCaucasian);
    }
}
