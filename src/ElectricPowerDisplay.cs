/*
 * Shows a power fraction as up to six child bar sprites named Bar0 to Bar5, starting with none
 * lit.
 */
using UnityEngine;
public class ElectricPowerDisplay : CacheBehaviour {
	[SerializeField]
	SpriteRenderer[] mBars = null;
	public override bool InitCache() {
		base.InitCache();
		mBars = new SpriteRenderer[6];
		for( int i = 0; i < mBars.Length; ++i ) {
			mBars[i] = this.GetChild<SpriteRenderer>($"Bar{i}");
		}
		return true;
	}
	void Awake() {
		ApplyPower(0);
	}
	public void ApplyPower(float power) {
		// The bar count is truncated, so power 0.5 lights 3 bars and any power below 1/6 lights
		// none.
		var barNum = (int)(mBars.Length * power);
		for( int i = 0; i < mBars.Length; ++i ) {
			mBars[i].gameObject.SetActive(i < barNum);
		}
	}
}
