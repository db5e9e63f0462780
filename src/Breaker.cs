/*
 * Breaker box that the player opens with a held key item and then touches again to clear a ghost.
 * Before it is opened, holding the key switches lock-on to a combination type with an Unlock tip.
 * Opening shows the cover sprite, takes and hides the key, and records Seaside_OpenBreaker
 * progress, which Init reads to show the opened cover again.
 */
using UniRx.Async;
using UnityEngine;

public class Breaker : TouchObjBase
{
	public HoldableObject mKey;
	[SerializeField]
	[Child("Cover", true)]
	private SpriteRenderer mCoverOpen;
	public Ghost mClearGhost;

	public void Init()
	{
		if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Seaside_OpenBreaker))
		{
			mCoverOpen.gameObject.SetActive(true);
		}
	}

	//-------------------------------------------------
	//
	//-------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		AppendLockOnSprite(mCoverOpen);
	}

	protected override LockOnType GetLockOnType()
	{
		if(IsCanUnlock())
		{
			return LockOnType.Combination;
		}
		return base.GetLockOnType();
	}

	private bool IsCanUnlock()
	{
		// The active state of the cover sprite doubles as the opened flag, so unlocking is offered
		// only while it is inactive and the key is held.
		return !mCoverOpen.gameObject.activeSelf && Player.Instance.IsHoldObj(mKey);
	}

	public override eActionTips GetLockOnActionTips()
	{
		if(IsCanUnlock())
		{
			return eActionTips.Unlock;
		}
		return base.GetLockOnActionTips();
	}

	public override void DoTouchAction()
	{
		if(!mCoverOpen.gameObject.activeSelf)
		{
			if (Player.Instance.IsHoldObj(mKey))
			{
				AudioManager.gi().Play2dSe(SeList.seBreaker);
				mCoverOpen.gameObject.SetActive(true);
				Player.Instance.UnHoldObj(mKey);
				Player.Instance.PlayAnimActionFront();
				mKey.gameObject.SetActive(false);
				GameScene.Instance.ClearProgressEnum(StageProgress.Seaside_OpenBreaker);
			}
			else
			{
				NoCollectReaction();
			}
		}
		else if(mCoverOpen.gameObject.activeSelf && !mClearGhost.IsCleared())
		{
			PlaySeTouch();
			Player.Instance.PlayAnimActionFront();
			mClearGhost.Clear().Forget();
		}
	}

	public override bool CanTouchWhenHold()
	{
		return Player.Instance.IsHoldObj(mKey);
	}
}
