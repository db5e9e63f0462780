/*
 * Toggles a bath cover between open and closed sprites on each touch, starting covered, and
 * reports the current state through IsCovered. Each touch swaps which child sprite is active,
 * restarts that sprite's tween, plays the matching sound and calls CollectAndReaction.
 */
using UnityEngine;

public class BathCover : TouchCollectObjBase
{
	[SerializeField]
	[Child("BathCoverOpen", true)]
	private SpriteRenderer mBathCoverOpen;
	[SerializeField]
	[Child("BathCoverClose", true)]
	private SpriteRenderer mBathCoverClose;

	/// <summary>
	/// Starts true, so the first touch opens the cover.
	/// </summary>
	private bool mIsCovered = true;

	//-------------------------------------------------
	//
	//-------------------------------------------------
	protected override void Awake()
	{
		// Hands both sprites to InitTween once, before DoTouchAction calls ResetTween on whichever
		// sprite becomes visible.
		InitTween(mBathCoverOpen, mBathCoverClose);
	}

	//-------------------------------------------------
	//
	//-------------------------------------------------
	public override void DoTouchAction()
	{
		if (mIsCovered)
		{
			Player.Instance.PlayAnimActionFront();
			KuuGo.Activate(mBathCoverOpen);
			KuuGo.Deactivate(mBathCoverClose);
			this.ResetTween(mBathCoverOpen);
			AudioManager.gi().Play2dSe(SeList.SeBathOpen);
			CollectAndReaction();
			mIsCovered = false;       
		}
		else
		{
			Player.Instance.PlayAnimActionFront();
			KuuGo.Activate(mBathCoverClose);
			KuuGo.Deactivate(mBathCoverOpen);
			this.ResetTween(mBathCoverClose);
			AudioManager.gi().Play2dSe(SeList.SeBathClose);
			CollectAndReaction();
			mIsCovered = true;
		}
	}

	//-------------------------------------------------
	//
	//-------------------------------------------------
	public bool IsCovered()
	{
		return mIsCovered;
	}
}
