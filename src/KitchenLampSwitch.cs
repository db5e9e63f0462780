/*
 * Each touch plays the action animation and a switch sound, then toggles a linked lamp that is
 * hidden in Awake.
 */
using Constant;

public class KitchenLampSwitch : TouchObjBase
{
	public Lamp mLamp;

	protected override void Awake()
	{
		base.Awake();
		mLamp.Hide();
	}

	public override void DoTouchAction()
	{
		Player.Instance.PlayAnimAction();
		AudioManager.gi().Play2dSe(SeList.switch_koutatsu);
		mLamp.Toggle();
	}
}
