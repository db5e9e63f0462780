/*
 * Storage door that toggles on touch and closes itself when OnExitArea is called while it is open.
 * ApplyDoor is the one place that maps mIsOpen onto visuals. It swaps the door sprites, shows or
 * hides the kitchen lamp emission and the child lamp, refits the collider and restarts tweens.
 * Awake calls it once, so the closed look applies from the start.
 */
using UnityEngine;

public class ColdStorage : TouchObjBase 
{
	[SerializeField]
	[Child("Lamp", true)]
	private Lamp mChildLamp;

	[SerializeField]
	[Child("ColdStorage_Open", true)]
	private SpriteRenderer mDoorOpen;
	[SerializeField]
	[Child("ColdStorage_Close", true)]
	private SpriteRenderer mDoorClose;

	[SerializeField]
	private SpriteRenderer mKitchenLampEmission;

	private bool mIsOpen = false;


	protected override void Awake()
	{
		base.Awake();
		ApplyDoor();
	}

	public void OnExitArea()
	{
		if(mIsOpen)
		{
			mIsOpen = false;
			ApplyDoor();
		}
	}

	public override void DoTouchAction()
	{
		NoCollectReaction();
		Player.Instance.PlayAnimAction();
		Toggle();
	}

	private void Toggle()
	{
		mIsOpen = !mIsOpen;
		// Sets mNeedUpdateLockOn on every toggle, because ApplyDoor changes the collider shape.
		mNeedUpdateLockOn = true;
		if (mIsOpen)
		{
			AudioManager.gi().Play2dSe(SeList.ColdStorageOpen);
		}
		else
		{
			AudioManager.gi().Play2dSe(SeList.ColdStorageClose);
		}
        ApplyDoor();
	}

	private void ApplyDoor()
	{
        if (mIsOpen)
        {
            mDoorClose.gameObject.SetActive(false);
            mDoorOpen.gameObject.SetActive(true);
            mKitchenLampEmission.gameObject.SetActive(true);
            ActorUtil.FitColliderToSprite(mCollider as BoxCollider2D, mDoorOpen);
            ResetTween(mDoorOpen);
			mChildLamp.Show();
        }
        else
        {
            mDoorClose.gameObject.SetActive(true);
            mDoorOpen.gameObject.SetActive(false);
            mKitchenLampEmission.gameObject.SetActive(false);
            // When closed, the collider fits the object's own mRenderer rather than the
            // closed-door sprite, and both renderers get their tweens reset.
            ActorUtil.FitColliderToSprite(mCollider as BoxCollider2D, mRenderer);
            ResetTween(mRenderer, mDoorClose);
			mChildLamp.Hide();
        }
    }
}
