/*
 * A cabinet door that flips between a closed sprite and an open sprite on each touch. Only one
 * sprite is active at a time; the collider is refit to it and its tween restarts. Awake applies
 * the closed state silently, so no sound plays at load.
 */
using Constant;
using UnityEngine;

public class KitchenChestCover : TouchObjBase
{
	[SerializeField]
	[Child("KitchenChestBottomDoor", true)]
	private SpriteRenderer mDoorClose;

	[SerializeField]
	[Child("KitchenChestBottomDoor_Open", true)]
	private SpriteRenderer mDoorOpen;

	private bool mIsOpen;

	protected override void Awake()
	{
		InitTween(mDoorOpen, mDoorClose);
		ApplyDoor(isSilent: true);
	}

	public override void DoTouchAction()
	{
		Player.Instance.PlayAnimAction();
		// Toggled before ApplyDoor, so the sound and sprite chosen there match the new state.
		mIsOpen = !mIsOpen;
		ApplyDoor(isSilent: false);
	}

	private void ApplyDoor(bool isSilent = true)
	{
		if (mIsOpen)
		{
			if (!isSilent)
			{
				AudioManager.gi().Play2dSe(SeList.kitchenDoor_open1);
			}
			mDoorClose.gameObject.SetActive(value: false);
			mDoorOpen.gameObject.SetActive(value: true);
			ActorUtil.FitColliderToSprite(mCollider as BoxCollider2D, mDoorOpen);
			ResetTween(mDoorOpen);
		}
		else
		{
			if (!isSilent)
			{
				AudioManager.gi().Play2dSe(SeList.door_check);
			}
			mDoorClose.gameObject.SetActive(value: true);
			mDoorOpen.gameObject.SetActive(value: false);
			ActorUtil.FitColliderToSprite(mCollider as BoxCollider2D, mDoorClose);
			ResetTween(mDoorClose);
		}
	}
}
