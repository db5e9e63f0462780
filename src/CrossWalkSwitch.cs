/*
 * Crosswalk switch that, until its ghost is cleared, runs a demo sequence on touch. The sequence
 * plays a sound, collects, animates the player and starts the demo. It then lights the indicator
 * for 2 seconds, clears the ghost and ends the demo. After the ghost is cleared, touches only call
 * CollectAndReaction.
 */
using UniRx.Async;
using UnityEngine;

public class CrossWalkSwitch : TouchCollectObjBase , IUseStartDemo
{
    [SerializeField]
	private SpriteRenderer mIndicator;
	public Ghost mClearGhost;

    public override bool InitCache()
    {
        base.InitCache();
        // Looks the indicator up by child name, which replaces any serialized value.
        mIndicator = this.GetChild<SpriteRenderer>("Indicator");
        return true;
    }

    public override void DoTouchAction()
	{
		if(!mClearGhost.IsCleared())
		{
			SwitchOn().Forget();
		}
		else
		{
			CollectAndReaction();
		}
    }

	private async UniTask SwitchOn()
	{
		AudioManager.gi().Play2dSe(SeList.seSmartPhoneTap1);
		CollectThis();
		Player.Instance.PlayAnimActionFront();
		await GameScene.Instance.StartDemo(this);
		mIndicator.gameObject.SetActive(true);
		await KuuTime.Wait(2.0f);
		mIndicator.gameObject.SetActive(false);
		await mClearGhost.Clear();
		await GameScene.Instance.EndDemo(this);
    }

	public Object GetContext()
	{
		return this;
	}
}
