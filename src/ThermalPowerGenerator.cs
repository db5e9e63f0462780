/*
 * Simulates a generator whose power rises only while the supply speed fed in from outside tracks a
 * demand that cycles between a low phase and a high phase. Each playable frame, demand and supply
 * move toward their targets at capped rates. Power grows when the two are within a band and decays
 * otherwise, and the result drives the display and two meter needles. UpdateSpeed sets the supply
 * target, and IsGeneratorMax reports when power reaches 0.8.
 */
using UnityEngine;

public class ThermalPowerGenerator : GeneratorBase
{
	[SerializeField] [Child("ThermalPowerGenerator_e", true)] private SpriteRenderer mEmission = null;
	[SerializeField] [Child("ThermalPowerMeter/Demand", true)] private RotateSprite mDemand = null;
	[SerializeField] [Child("ThermalPowerMeter/Supply", true)] private RotateSprite mSupply = null;
	public Color mEmissionColorHigh = Color.black;
	public Color mEmissionColorLow = Color.black;
	private float mDemandSpeed = 0.9f;
	private const float cDemandSpeedLow = 0.0f;
	private const float cDemandSpeedHigh = 0.9f;
	private const float cDemandRandomAmp = 0.0f;
	private const float cLowTime = 5f;
	private const float cHighTime = 4f;
	private const float cBandSize = 0.2f;
	private const float cGravity = 0.05f;
	private const float cPowerVelMaxHigh = 0.16f;
	private const float cPowerVelMaxLow = 0.0f;
	private const float cSpeedAccelDemand = 0.7f;
	private const float cSpeedAccelSupply = 2f;
	private const float cPowerMax = 0.8f;
	private float mPower = 0.0f;
	private float mSpeedRaw = 0.0f;
	private float mSupplySpeed = 0.0f;
	private float mTime = 0.0f;

	public override bool IsGeneratorMax()
	{
		return mPower >= cPowerMax;
	}

	public override void UpdateSpeed( float speed )
	{
		mSpeedRaw = speed;
	}

	private void Update()
	{
		if( !SingletonMonoBehaviour<GameScene>.Instance.IsPlayable() ) return;
		// This is the position within the 9-second cycle: up to 5 seconds is the low-demand phase,
		// and the remaining 4 seconds are the high phase.
		float cycle_time = KuuMath.Mod( mTime, ( cLowTime + cHighTime ) );
		float power = 0.0f;
		float demand_target;
		if( cycle_time <= cLowTime )
		{
			demand_target = cDemandSpeedLow;
			mDemandSpeed = Mathf.Lerp( mDemandSpeed, cDemandSpeedLow, 0.1f );
			mEmission.color = mEmissionColorLow;
		}
		else
		{
			demand_target = cDemandSpeedHigh;
			mDemandSpeed = Mathf.Lerp( mDemandSpeed, cDemandSpeedHigh, 0.1f );
			mEmission.color = mEmissionColorHigh;
		}
		demand_target += UnityEngine.Random.Range( -cDemandRandomAmp, cDemandRandomAmp );
		// Demand moves toward its target by at most 0.7 per second. For example, at Dt 0.02 it
		// changes by no more than 0.014 in a frame.
		mDemandSpeed = Mathf.Clamp( demand_target, ( mDemandSpeed - cSpeedAccelDemand * KuuTime.Dt ), ( mDemandSpeed + cSpeedAccelDemand * KuuTime.Dt ) );
		mSupplySpeed = Mathf.Clamp( mSpeedRaw, ( mSupplySpeed - cSpeedAccelSupply * KuuTime.Dt ), ( mSupplySpeed + cSpeedAccelSupply * KuuTime.Dt ) );

		mEmission.color = Color.Lerp( mEmissionColorLow, mEmissionColorHigh, Mathf.InverseLerp( cDemandSpeedLow, cDemandSpeedHigh, mDemandSpeed ) );

		power = mSupplySpeed * cPowerVelMaxHigh;
		float delta = Mathf.Abs( mSupplySpeed - mDemandSpeed );
		if( delta < cBandSize )
		{
			// Gain fades linearly with mismatch. With supply 0.9 and demand 0.8, delta 0.1 is half
			// the band, so add is half of 0.9 × 0.16, which is 0.072 per second.
			float add = Mathf.Lerp( power, cPowerVelMaxLow, delta / cBandSize );
			mPower = Mathf.Clamp( ( mPower + add * KuuTime.Dt ), 0f, 1f );
		}
		else
		{
			//Power drop
			mPower = Mathf.Clamp( ( mPower - cGravity * KuuTime.Dt ), 0f, 1f );
		}
		// Power is clamped to 1 but shown relative to 0.8, so the value passed to the display can
		// reach 1.25.
		mDisplay.ApplyPower( mPower / cPowerMax );

		mTime = KuuMath.Mod( ( mTime + KuuTime.Dt ), ( cLowTime + cHighTime ) );

		// Speed 0 maps to 135 degrees and speed 1 to -135 degrees, and the needle angle is then
		// negated.
		float demand_target_angle = Mathf.Lerp( 135f, -135f, mDemandSpeed );
		float supply_target_angle = Mathf.Lerp( 135f, -135f, mSupplySpeed );
		mDemand.mAngle = -demand_target_angle;
		mSupply.mAngle = -supply_target_angle;
	}
}
