/*
 * Carries a water bucket that shows drops once filled and lines itself up with its drinking
 * fountain whenever it is put down.
 */
using UnityEngine;

public class WaterBucket : HoldableObject
{
	[SerializeField] [Child("Drops")] private SpriteRenderer mDrops;
	private bool mIsWaterFull;
	public DrinkingFountain mDrinkingFountain;

	protected override void Awake()
	{
		base.Awake();
		AppendLockOnSprite(mDrops);
		mDrops.gameObject.SetActive(false);
	}

	public bool IsWaterFull()
	{
		return mIsWaterFull;
	}

	public void FullWater()
	{
		mIsWaterFull = true;
		mDrops.gameObject.SetActive(true);
	}

	public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
	{
		// The drop position is snapped by the fountain before the base class places the bucket, so
		// the bucket can end up aligned under the fountain.
		position.x = mDrinkingFountain.TryAlignBucketX(position.x);
		
		base.OnUnHold(parent, position, layer, toFloor);
	}
}
