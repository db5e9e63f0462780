/*
 * Gift box that plays its Open animation with a sound on every touch and records, through
 * IsTouched, that it has been touched at least once.
 */
using UnityEngine;

public class GiftBox : TouchObjBase
{
	[SerializeField]
	[Me(true)]
	private Animator mAnimator;
	private bool mIsTouched = false;

	protected override void Awake()
	{
		base.Awake();
		needLamp = false;
	}

	public override void DoTouchAction()
	{
		AudioManager.gi().Play2dSe(SeList.seGiftBox, 0.8f);
		mAnimator.Play("Open");
		mIsTouched = true;
	}

	public bool IsTouched()
	{
		return mIsTouched;
	}
}
