/*
 * Keeps two flags for a ghost-like object, visible and existing, and passes each with its own
 * alpha to GhostUtil for fading the renderers. The flags flip according to whether the check
 * collider lies in lamp light. Callers choose which flag the lamp drives, and call UpdateAlphaBoth
 * to advance both fades.
 */
using UnityEngine;
public class GhostObjAlphaCtrl : CacheBehaviour {
	bool mVisible = true;
	bool mIsExist = true;
	float mAlpha = 1;
	float mNoiseAlpha = 1;
	public Collider2D mCheckCollider = null;
	public SpriteRenderer[] mRenderers = null;
	public Lamp mLamp = null;
	bool CtrlAlpha() {
		return GhostUtil.CtrlAlpha(ref mAlpha, mIsExist, mRenderers);
	}
	void ResetAlpha() {
		GhostUtil.ResetAlpha(ref mAlpha, mIsExist, mRenderers);
	}
	bool CtrlNoiseAlpha() {
		return GhostUtil.CtrlNoiseAlpha(ref mNoiseAlpha, mVisible, mRenderers);
	}
	void ResetNoiseAlpha() {
		GhostUtil.ResetNoiseAlpha(ref mNoiseAlpha, mVisible, mRenderers);
	}
	public void UpdateVisibleWithLamp() {
		var isOutOfLamp = !LampUtil.CalcIsInLamp(mCheckCollider);
		// Inside lamp light the object hides, and outside it shows again. Each call acts only on a
		// change, so the lamp fade starts once per change.
		if( !isOutOfLamp && mVisible ) Hide();
		if( isOutOfLamp && !mVisible ) Show();
	}
	public void UpdateExistWithLamp() {
		var isOutOfLamp = !LampUtil.CalcIsInLamp(mCheckCollider);
		// Same rule as above, applied to existence instead of visibility.
		if( !isOutOfLamp && mIsExist ) Disappear();
		if( isOutOfLamp && !mIsExist ) Appear();
	}
	public void UpdateAlphaBoth() {
		CtrlAlpha();
		CtrlNoiseAlpha();
	}
	public void StartDisappearIfNotVisible() {
		// Lets an object that light has already hidden also stop existing.
		if( !mVisible ) mIsExist = false;
	}
	public void SyncVisibleExist(bool visible, bool exist) {
		mVisible = visible;
		mIsExist = exist;
	}
	public bool IsExist() {
		return mIsExist;
	}
	public bool IsVisible() {
		return mVisible;
	}
	public bool IsEndDisappear() {
		// Each end check pairs its flag with GhostUtil's end test, so it is true only in its own
		// direction.
		return !mIsExist && GhostUtil.IsEndCtrlAlpha(mAlpha, mIsExist);
	}
	public bool IsEndAppear() {
		return mIsExist && GhostUtil.IsEndCtrlAlpha(mAlpha, mIsExist);
	}

	void Show() {
		mVisible = true;
		if( mLamp ) {
			mLamp.ShowFade();
		}
	}
	void Hide() {
		mVisible = false;
		if( mLamp ) {
			mLamp.HideFade();
		}
	}
	/// <summary>
	/// Restores existence and resets alpha; visibility and noise alpha are left as they are.
	/// </summary>
	public void Reset() {
		mIsExist = true;
		ResetAlpha();
	}
	public void Disappear() {
		mIsExist = false;
	}
	public void Appear() {
		mIsExist = true;
	}
}
