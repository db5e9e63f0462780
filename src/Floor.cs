/*
 * Scrolls the floor texture horizontally in proportion to camera x, while moving the floor itself
 * to stay under the camera. It can also step through vertical rows of a sheet over time. An
 * optional child reflection mask and a masked texture scroll in step with the main texture. Start
 * caches the starting offsets and scales, LateUpdate builds on them, and OnApplicationQuit writes
 * them back.
 */
using UnityEngine;
public class Floor : MonoBehaviour {
	[SerializeField]
	bool Invert = false;
	/// <summary>
	/// Scroll amount per unit of camera x; Invert flips its sign.
	/// </summary>
	const float mCorrectMoving = -0.00071f;
	Material mMainMat = null;
	Vector2 mStartOffset = Vector2.zero;
	float mStartScaleX = 0;
	Material mReflectionMaskMat = null;
	Vector2 mReflectionStartOffset = Vector2.zero;
	public float mTextureAnimTimePerFrame = 2;
	public int mTextureAnimSheetNumY = 1;
	bool mUseMask = false;
	Vector2 mMaskStartOffset = Vector2.zero;
	float mMaskScaleX = 0;
	void Start() {
		mMainMat = GetComponent<MeshRenderer>().material;
		var reflection_mask = KuuComp.TryGetChild<MeshRenderer>(this, "ReflectionMask");
		if( reflection_mask ) {
			mReflectionMaskMat = reflection_mask.material;
			mReflectionStartOffset = mReflectionMaskMat.mainTextureOffset;
		}
		mStartScaleX = mMainMat.mainTextureScale.x;
		mStartOffset = mMainMat.mainTextureOffset;
		// The mask texture scrolls only if the shader has _UseMask and its value is above zero.
		if( mMainMat.HasProperty("_UseMask") && mMainMat.GetFloat("_UseMask") > 0 ) {
			mUseMask = true;
			mMaskScaleX = mMainMat.GetTextureScale("_MaskTex").x;
			mMaskStartOffset = mMainMat.GetTextureOffset("_MaskTex");
		}
	}
    void LateUpdate() {
		var offset_x = CalcPosition(mStartOffset, mStartScaleX);
		float offset_y;
		if( mTextureAnimSheetNumY == 1 ) {
			offset_y = mStartOffset.y;
		}
		else {
			// Row = floor(time / frame time) mod row count, divided by row count. With 4 rows and
			// 2 seconds per frame, time 5 gives row 2 and an added offset of 0.5.
			offset_y = mStartOffset.y + (KuuMath.Mod(Mathf.FloorToInt(TimeManager.gi().GetTime() / mTextureAnimTimePerFrame)
												, mTextureAnimSheetNumY) ) * 1.0f / mTextureAnimSheetNumY;
		}
		// Materials are written only when the computed offset differs from the current one.
		if( mMainMat.mainTextureOffset.x != offset_x || mMainMat.mainTextureOffset.y != offset_y) {
			mMainMat.SetTextureOffset("_MainTex", new Vector2(offset_x, offset_y));
			if( mReflectionMaskMat ) {
				mReflectionMaskMat.SetTextureOffset("_MainTex", new Vector2(offset_x, mReflectionStartOffset.y));
			}
			if( mUseMask ) {
				var mask_offset_x = CalcPosition(mMaskStartOffset, mMaskScaleX);
				mMainMat.SetTextureOffset("_MaskTex", new Vector2(mask_offset_x, mMaskStartOffset.y));
			}
		}
		// Keeping the mesh at camera x leaves only the texture appearing to move.
		if( transform.position.x != Camera.main.transform.position.x ) {
			transform.position = new Vector3(Camera.main.transform.position.x, transform.position.y, transform.position.z);
		}
    }
	float CalcPosition(Vector2 targetOffset, float targetScaleX) {
		if( Invert ) return targetOffset.x - Camera.main.transform.position.x * (mCorrectMoving * -1) * targetScaleX;
		return targetOffset.x - Camera.main.transform.position.x * mCorrectMoving * targetScaleX;
	}
	void OnApplicationQuit() {
		mMainMat.SetTextureOffset("_MainTex", mStartOffset);
		if( mReflectionMaskMat ) {
			mReflectionMaskMat.SetTextureOffset("_MainTex", mReflectionStartOffset);
		}
		if( mUseMask )
			mMainMat.SetTextureOffset("_MaskTex", mMaskStartOffset);
	}
}
