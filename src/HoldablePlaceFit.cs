/*
 * Holdable that shows mHoldSprite while held. When set down under a PlaceArea listed in mFitInfos,
 * it switches to the first matching entry's sprite; any other drop keeps the held sprite.
 */
using System;
using UnityEngine;

public class HoldablePlaceFit : HoldableObject
{
	public Sprite mHoldSprite = null;

	[Serializable]
	public struct FitInfo
	{
		public PlaceArea mFitPlace;
		public Sprite mFitSprite;
	}
	public FitInfo[] mFitInfos;

	public override void OnHold( Transform parent )
	{
		base.OnHold( parent );
		ChangeSprite( mHoldSprite );
	}

	public override void OnUnHold( Transform parent, Vector3 position, int layer, bool toFloor )
	{
		base.OnUnHold( parent, position, layer, toFloor );

		var place = parent.GetComponent<PlaceArea>();
		foreach (var info in mFitInfos)
		{
			if( info.mFitPlace == place )
			{
				ChangeSprite( info.mFitSprite );
				break;
			}
		}
	}
}
