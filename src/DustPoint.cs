/*
 * A single dust spot with one life. It is cleaned when a collider named VacuumArea enters it or
 * when it is forced, and it starts one twinkle effect that EndTwinkle later removes.
 */
using UnityEngine;
public class DustPoint : CacheBehaviour {
	int mLife = 1;
	Effect mTwinkle = null;
	public bool mIsDrawDebug = false;
	public const int cLifeMax = 1;
	public bool IsCleaned() {
		return mLife == 0;
	}
	void OnTriggerEnter2D(Collider2D collision) {
		if( collision.name != "VacuumArea" ) return;
		// An already cleaned spot ignores further hits, so life does not drop below zero.
		if( mLife <= 0 ) return;

		mLife--;
		if( mLife == 0 ) {
			StartTwinkle();
		}
	}
	public int GetLife() {
		return mLife;
	}
	/// <summary>
	/// Returns false for an already cleaned spot, so callers can tell which spots changed.
	/// </summary>
	public bool CleanForce() {
		if( mLife <= 0 ) return false;

		mLife = 0;
		StartTwinkle();
		return true;
	}
	void StartTwinkle() {
		if( mTwinkle != null ) return;
		mTwinkle = EffectManager.gi().Shot(EffectList.DustTwinkle, transform.position, transform);
	}
	public void EndTwinkle() {
		if( mTwinkle == null ) return;
		mTwinkle.Destroy();
		mTwinkle = null;
	}
}
