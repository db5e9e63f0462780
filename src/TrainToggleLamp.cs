/*
 * Each toggle opens one lamp and closes the other, skipping their reactions.
 */
using UnityEngine;

public class TrainToggleLamp : CacheBehaviour
{
	[SerializeField] [Child( "LampA", true )] private Lamp mLampA = null;
	[SerializeField] [Child( "LampB", true )] private Lamp mLampB = null;

	public void ToggleToA()
	{
		mLampA.OpenNoReaction();
		mLampB.CloseNoReaction();
	}

	public void ToggleToB()
	{
		mLampA.CloseNoReaction();
		mLampB.OpenNoReaction();
	}
}
