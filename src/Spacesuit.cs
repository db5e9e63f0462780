/*
 * Touching the suit starts the clear demo in balloon view and does not wait for it to finish.
 * ClimbStairTakePhotoGetOffStair is a separate scripted sequence. It walks the player up the
 * stair, fades a white photo flash in and out while the player's skin turns to the ghost skin,
 * then brings the player back down. Short waits separate the steps.
 */
using UniRx.Async;
using UnityEngine;

public class Spacesuit : TouchObjBase
{
	public SceneDemo mClearDemo;

	[SerializeField, Child("Spacesuit_stair/AnchorUp")]
	Transform mAnchorUp;
	[SerializeField, Child("Spacesuit_stair/AnchorDown")]
	Transform mAnchorDown;

	public override void DoTouchAction()
	{
		Clear().Forget();
	}
	async UniTask Clear()
	{
		await mClearDemo.StartDemo(NovelViewType.Balloon);
	}

	public async UniTask ClimbStairTakePhotoGetOffStair()
	{
		await ClimbStair();
		await KuuTime.Wait(2f);
		await TakePhoto();
		await KuuTime.Wait(1f);
		await GetOffStair();
	}

	public async UniTask ClimbStair()
	{
		Transform from = mAnchorDown;
		Transform to = mAnchorUp;
		ICharacterActor chara = Player.Instance;
		// The player first walks to the x of the lower anchor. The climb starts only after a
		// one-second idle, facing right.
		await ActorUtil.WalkToTarget(chara, from.position.x, 50f, true);
		chara.PlayActionIdle();
		await KuuTime.Wait(1f);
		bool dir = true;
		chara.LookDir(dir);
		chara.PlayActionWalk(50f * KuuMath.Signf(dir));
		// For two seconds the callback lerps by t from the lower anchor to the upper one, and
		// UpdateStair places the character on each point. GetOffStair runs the same lerp in
		// reverse.
		await Task.ForNrm(2f, t => chara.UpdateStair(Vector3.Lerp(from.position, to.position, t)));
		chara.PlayActionIdle();
	}

	public async UniTask GetOffStair()
	{
		Transform from = mAnchorUp;
		Transform to = mAnchorDown;
		ICharacterActor chara = Player.Instance;
		bool dir = false;
		chara.LookDir(dir);
		chara.PlayActionWalk(50f * KuuMath.Signf(dir));
		await Task.ForNrm(2f, t => chara.UpdateStair(Vector3.Lerp(from.position, to.position, t)));
		chara.PlayActionIdle();
	}

	public async UniTask TakePhoto()
	{
		SpriteRenderer flash_cover = MainCamera.gi().GetPhotoFlashCover();
		flash_cover.gameObject.SetActive(true);
		flash_cover.color = Color.clear;

		AudioManager.gi().Play2dSe(SeList.fuwan, 1f, 1.0f);

		await flash_cover.DOColor(new Color(1f, 1f, 1f, 1f), 0.6f).ToAwaiter();
		// The skin swap happens after the 0.6-second fade to opaque white, while the cover hides
		// the player. Afterwards the cover fades out over five seconds.
		Player.Instance.ChangeSkinToGhost();

		await KuuTime.Wait(0.5f);

		await flash_cover.DOColor(new Color(1f, 1f, 1f, 0f), 5f).ToAwaiter();
		flash_cover.gameObject.SetActive(false);
	}
}
