/*
 * Plant that turns wet when hose water stays on it long enough. Init restores the wet state if the
 * stage progress is already cleared. While the plant is dry, contact with a collider whose parent
 * has a WaterHoseHead feeds a wet timer. FixedUpdate shows the water animation only during
 * contact, drains the timer, and at three seconds switches the plant to wet, plays a monologue and
 * records the progress.
 */
using UnityEngine;
using UniRx.Async;

public class PlantDry : HoldableObject
{
	public Sprite mWetSprite = null;
	public Sprite mDrySprite = null;

	[SerializeField, Child( "Water", true )]
	Animator mWater = null;

	[SerializeField, Child( "PlantWetWater", true )]
	SpriteRenderer mWetWater = null;

	float mWetTime = 0f;
	const float cWetTimeMax = 3f;
	bool mIsWet = false;
	bool mIsWaterStaying = false;

	public void Init()
	{
		if( GameScene.Instance.IsDoneProgressEnum( StageProgress.Seaside_WetPlant ) )
		{
			mRenderer.sprite = mWetSprite;
			mWetWater.gameObject.SetActive( true );
			mIsWet = true;
		}
		else
		{
			mIsWet = false;
		}
	}

	private void OnTriggerStay2D( Collider2D collision )
	{
		if( !mIsWet && collision.transform.parent && collision.transform.parent.GetComponent<WaterHoseHead>() )
		{
			// With one contact per step the net gain, after FixedUpdate's decrement, is one fixed
			// step, so about 3 s of steady spraying reaches cWetTimeMax; without contact the timer
			// drains at the same rate.
			mWetTime += Time.fixedDeltaTime * 2f;
			mIsWaterStaying = true;
		}
	}

	public override void OnHold(Transform parent)
	{
		base.OnHold(parent);
		if (mIsWet)
		{
			GameScene.Instance.Monologue.PlayTextByKey( "Monologue/Seaside", "PlantWet" );
		}
	}

	void FixedUpdate()
	{
		if (!mIsWet)
		{
			if( mIsWaterStaying && !mWater.gameObject.activeSelf )
			{
				mWater.gameObject.SetActive( true );
			}
			else if( !mIsWaterStaying && mWater.gameObject.activeSelf )
			{
				mWater.gameObject.SetActive( false );
			}
			// Cleared every step, so the water shows only while OnTriggerStay2D keeps setting the
			// flag.
			mIsWaterStaying = false;

			if (mWetTime > 0f)
			{
				if (mWetTime >= cWetTimeMax)
				{
					mRenderer.sprite = mWetSprite;
					mWater.gameObject.SetActive( false );
					GameScene.Instance.Monologue.PlayTextByKey( "Monologue/Seaside", "CompletePlantDryToWet" );
					GameScene.Instance.ClearProgressEnum( StageProgress.Seaside_WetPlant );
					mWetWater.gameObject.SetActive(true);
					mIsWet = true;
				}
				else
				{
					mWetTime -= Time.fixedDeltaTime;
					mWetTime = Mathf.Max(0, mWetTime);
				}
			}
		}
	}

	public bool IsWet() { return mIsWet; }
}
