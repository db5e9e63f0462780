/*
 * Abstract base for objects the player touches. Subclasses implement DoTouchAction and may allow
 * touching while holding or grabbing, both off by default. The helpers play the touch sound and
 * show mTouchCaption when one is set.
 */
using UnityEngine;

public abstract class TouchObjBase : ActionObjBase
{
	[SerializeField]
	protected string mTouchCaption;


	public abstract void DoTouchAction();

	public virtual bool CanTouchWhenHold()
	{
		return false;
	}

	public virtual bool CanTouchWhenGrab()
	{
		return false;
	}

	protected void NoCollectReaction()
	{
		PlaySeTouch();
		TryShowTouchCaption();
	}

	protected void NoCollectNoReaction()
	{
		TryShowTouchCaption();
	}

	public override bool CanLockOn()
	{
		if (!base.CanLockOn())
		{
			return false;
		}
		return true;
	}

	protected void PlaySeTouch()
	{
		AudioManager.gi().Play2dSe("touch", 1f, 1.0f);
	}

	protected bool HasTouchCaption()
	{
		// A null or empty caption counts as no caption.
		return !string.IsNullOrEmpty(mTouchCaption);
	}

	void TryShowTouchCaption()
	{
		if (HasTouchCaption())
		{
			ShowTouchCaption(mTouchCaption);
		}
	}
}
