/*
 * Toggles a recorder on each touch, turning its "Lamp_e" child on or off and setting needLamp to
 * the opposite value. Start applies the initial off state, so the visuals match switchOn before
 * any touch.
 */
using CharaEventDic;
using UnityEngine;

public class Recorder : TouchCollectObjBase
{
	[SerializeField]
	private TV targetTV;

	private bool switchOn;

	Transform emission;

	protected override void Awake()
	{
		base.Awake();
		emission = KuuTrans.FindSafe(transform, "Lamp_e");
	}

	void Start()
	{
		OnChangeSwitchOn();
	}

	public override void DoTouchAction()
	{
		CollectAndReaction();
		Player.Instance.PlayAnimAction();
		Toggle();
	}

	private void Toggle()
	{
		switchOn = !switchOn;
		AudioManager.gi().Play2dSe("switchTV", 1f, 1f);
		OnChangeSwitchOn();
	}

	private void OnChangeSwitchOn()
	{
		if (switchOn)
		{
			emission.gameObject.SetActive(true);
			needLamp = false;
		}
		else
		{
			emission.gameObject.SetActive(false);
			needLamp = true;
		}
	}
}
