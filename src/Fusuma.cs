/*
 * Sliding door pair driven by an Animator with Open and Close clips and an open flag, toggled on
 * each touch. Open and Close bind the player to a one-shot action animation and play the door clip
 * and sound. They release the bind once both finish. CloseByGhost plays only the close clip and
 * sound, without involving the player. GetFusumaClosePos returns a world point offset from the
 * object.
 */
using UniRx.Async;
using UnityEngine;

public class Fusuma : TouchObjBase
{
	/// <summary>
	/// The Animator and mFusumaL are both taken from the same FusumaL child.
	/// </summary>
	[SerializeField]
	[Child("FusumaL", true)]
	private Animator mAnim;
	
	[SerializeField]
	[Child("FusumaL", true)]
	private SpriteRenderer mFusumaL;
	[SerializeField]
	[Child("FusumaR", true)]
	private SpriteRenderer mFusumaR;

	[SerializeField]
	private Vector3 mFusumaCloseOffset;

	private bool mIsOpen = false;

	public override void DoTouchAction()
	{
		NoCollectReaction();
		if (mIsOpen == false)
		{
			Open().Forget();	
		}
		else
		{
			Close().Forget();
		}
	}

    protected override void Awake()
	{
		InitTween(mFusumaL, mFusumaR);
	}

	public bool IsOpen()
	{
		return mIsOpen;
	}

	public async UniTask Close()
	{
        // The flag flips before the animation starts, so during the transition IsOpen already
        // reports the target state.
        mIsOpen = false;
        UniTask task_action = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
        UniTask task_close = KuuAnim.PlayAndWaitAnim(mAnim, "Close");
        AudioManager.gi().Play2dSe(SeList.seFusumaClose);
        await UniTask.WhenAll(task_close, task_action);
        Player.Instance.EndBind();
	}

	public async UniTask CloseByGhost()
	{
        mIsOpen = false;
        UniTask task_close = KuuAnim.PlayAndWaitAnim(mAnim, "Close");
        AudioManager.gi().Play2dSe(SeList.seFusumaClose);
        await task_close;
	}

	public async UniTask Open()
	{
        mIsOpen = true;
        UniTask task_action = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
        UniTask task_open = KuuAnim.PlayAndWaitAnim(mAnim, "Open");
        AudioManager.gi().Play2dSe(SeList.seFusumaOpen);
        await UniTask.WhenAll(task_open, task_action);
        Player.Instance.EndBind();
    }

	public Vector3 GetFusumaClosePos()
	{
		return transform.position + mFusumaCloseOffset;
    }
}
