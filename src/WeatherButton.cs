/*
 * Pressing the button plays a touch sound and action, and starts the machine's Move animation only
 * while it idles.
 */
using UnityEngine;

public class WeatherButton : TouchObjBase 
{
	public Animator mMachineAnimator;

	public override void DoTouchAction()
	{
		PlaySeTouch();
		Player.Instance.PlayAnimAction();

		if(mMachineAnimator.IsPlayAnim("Idle"))
		{
			mMachineAnimator.Play("Move");
		}
	}
}
