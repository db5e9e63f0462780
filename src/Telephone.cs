/*
 * Telephone that rings when its action starts. It plays the player's action animation and the ring
 * sound and shows its child lamp, then hides the lamp when the action ends. endTime is set to 8.
 */
using UnityEngine;

public class Telephone : AutoTurnOffObject
{
	
	Lamp targetLamp = null;

    protected override void Awake()
    {
        base.Awake();
        endTime = 8f;
		targetLamp = gameObject.GetComponentInChildren<Lamp>();
		targetLamp.EnableAlwaysEmission();
	}

	protected override bool OnStartAction()
	{
        Player.Instance.PlayAnimAction();
        AudioManager.gi().Play2dSe("telephone", 1f, 1.0f);
        targetLamp.Show();
		return true;
	}

	protected override void OnEndAction()
	{
		targetLamp.Hide();
	}
}
