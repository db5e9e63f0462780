/*
 * Toggles a closet door between open and closed sprites on each touch, starting closed. Each
 * toggle swaps the active sprite and refits the box collider to the newly shown sprite, so the
 * touch area follows the door's outline. It then restarts that sprite's tween and plays the
 * matching sound.
 */
using UnityEngine;

public class ClosetDoor : TouchObjBase
{
	[SerializeField]
	[Child("DoorOpen", true)]
	private SpriteRenderer mDoorOpen;
	[SerializeField]
	[Child("DoorClose", true)]
	private SpriteRenderer mDoorClose;

	/// <summary>
	/// False at start, so the first touch opens the door.
	/// </summary>
	private bool mIsOpen = false;

	//-------------------------------------------------
	//
	//-------------------------------------------------
	protected override void Awake()
	{
		InitTween(mDoorOpen, mDoorClose);
	}

	//-------------------------------------------------
	//
	//-------------------------------------------------
	public override void DoTouchAction()
	{
		if (mIsOpen)
		{
			Player.Instance.PlayAnimAction();
			KuuGo.Activate(mDoorClose);
			KuuGo.Deactivate(mDoorOpen);
			ActorUtil.FitColliderToSprite(mCollider as BoxCollider2D, mDoorClose);
			this.ResetTween(mDoorClose);
			AudioManager.gi().Play2dSe(SeList.seClosetClose);
			NoCollectNoReaction();
			mIsOpen = false;
		}
		else
		{
			Player.Instance.PlayAnimAction();
			KuuGo.Activate(mDoorOpen);
			KuuGo.Deactivate(mDoorClose);
			ActorUtil.FitColliderToSprite(mCollider as BoxCollider2D, mDoorOpen);
			this.ResetTween(mDoorOpen);
			AudioManager.gi().Play2dSe(SeList.seClosetOpen);
			NoCollectNoReaction();
			mIsOpen = true;
		}
    }
}
