/*
 * A gate shown by two dinosaur animators. Opening runs both animators at speed 1 and closing
 * freezes them at speed 0. The async variants wait one more second after the change.
 */
using UnityEngine;
using UniRx.Async;
public class FightingDinosaurs : GateBase {
    [SerializeField][Child("Stegosaurus_Base", true)]
    Animator mAnimRight;
    [SerializeField][Child("Tyrannosaurus_Base", true)]
    Animator mAnimLeft;
    [SerializeField][Child("Stegosaurus_Base/Stegosaurus/Iguanodon_Head", true)]
    HoldableObject mIguanodonHead;
	bool mIsOpen = false;
	/// <summary>
	/// Both animators start frozen, and the held head's shadow and perspective are turned off
	/// before use.
	/// </summary>
	void Awake() {
		mAnimLeft.speed = 0;
		mAnimRight.speed = 0;
		mIguanodonHead.DisableShadowAndPers();
	}
	public override async UniTask Close() {
		CloseNoReaction();
		await KuuTime.Wait(1);
	}
	public override void CloseNoReaction() {
		mAnimLeft.speed = 0;
		mAnimRight.speed = 0;
		mIsOpen = false;
	}
	public override bool IsOpen() {
		return mIsOpen;
	}
	public override async UniTask Open() {
		OpenNoReaction();
		await KuuTime.Wait(1);
	}
	public override void OpenNoReaction() {
		mAnimLeft.speed = 1f;
		mAnimRight.speed = 1f;
		mIsOpen = true;
	}
}
