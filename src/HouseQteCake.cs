/*
 * Cake whose touch only sets a flag readable through IsTouched. Vanish plays a strike sound and
 * the fire Animator's Vanish state, waits one frame, then waits for that one-shot animation to
 * finish.
 */
using UniRx.Async;
using UnityEngine;

public class HouseQteCake : TouchObjBase
{
	private bool mIsTouched = false;

	[SerializeField]
	[Child("CakeFire", true)]
	private Animator mFire;

    protected override void Awake()
    {
        base.Awake();
        
        needLamp = false;
    }

    public override void DoTouchAction()
	{
		StartTouch().Forget();
	}


	private async UniTask StartTouch()
	{
		mIsTouched = true;
	}

	public bool IsTouched()
	{
		return mIsTouched;
	}

	public async UniTask Vanish()
	{
        AudioManager.gi().Play2dSe(SeList.StrikeFire);
        mFire.Play("Vanish");
        await UniTask.Yield();
		await KuuAnim.WaitOneTime(mFire);
	}
}
