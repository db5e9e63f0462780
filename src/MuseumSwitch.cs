/*
 * A wall button that drives an ISwitch, or the IToggleSwitch when no ISwitch is set. The first
 * press runs inside a scene demo and waits for an asynchronous activation; later presses skip the
 * demo and activate at once. Pressing while the ISwitch is activated deactivates it and shows the
 * raised-button sprite again.
 */
using Constant;
using UniRx.Async;
using UnityEngine;

public class MuseumSwitch : TouchCollectObjBase, IUseStartDemo
{
	[SerializeField]
	private SpriteRenderer mButtonUpSprite;

	[Restrict(typeof(ISwitch))]
	public CacheBehaviour mSwitch;

	[Restrict(typeof(IToggleSwitch))]
	public CacheBehaviour mToggleSwitch;

	private bool mIsAlreadyPush;

	protected ISwitch Switch => mSwitch as ISwitch;

	protected IToggleSwitch ToggleSwitch => mToggleSwitch as IToggleSwitch;

	public override bool InitCache()
	{
		base.InitCache();
		mButtonUpSprite = KuuComp.GetChild<SpriteRenderer>(this, "ButtonUp");
		return true;
	}

	public override void DoTouchAction()
	{
		// Runs asynchronously, so DoTouchAction returns before the demo and switch steps finish.
		SwitchToggle();
	}

	private async UniTask SwitchToggle()
	{
		AudioManager.gi().Play2dSe(SeList.switch_st04_kabe);
		CollectThis();
		Player.Instance.PlayAnimAction();
		if (!mIsAlreadyPush)
		{
			await SingletonMonoBehaviour<GameScene>.Instance.StartDemo(this);
		}
		if (Switch != null)
		{
			if (Switch.IsActivated())
			{
				mButtonUpSprite.gameObject.SetActive(value: true);
				Switch.Deactivate();
			}
			else
			{
				mButtonUpSprite.gameObject.SetActive(value: false);
				if (!mIsAlreadyPush)
				{
					await Switch.ActivateAsync();
				}
				else
				{
					Switch.Activate();
				}
			}
		}
		else
		{
			ToggleSwitch.Toggle();
		}
		if (!mIsAlreadyPush)
		{
			await SingletonMonoBehaviour<GameScene>.Instance.EndDemo(this);
		}
		// Set last, so every step of the first press sees it as false.
		mIsAlreadyPush = true;
	}

	public Object GetContext()
	{
		return this;
	}
}
