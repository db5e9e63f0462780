/*
 * Sets global shader values each frame for a light sprite placed between this transform and
 * PositionB by mLerpRate, plus a mask sprite at MaskAnchor, or at MaskHideAnchor when hidden.
 * ToggleToA and ToggleToB animate mLerpRate over a given time, then snap the rate and the
 * VolumeLights transform to the end point; the Now variants snap at once. StartMaskBridge and
 * StartMaskTunnelCover choose the mask and pass its sprite out to the caller.
 */
using UniRx.Async;
using UnityEngine;

public class ShiftedLight : CacheBehaviour
{
    [SerializeField] Sprite mSprite;
    [SerializeField] Sprite mSpriteEmpty;
    [SerializeField] Sprite mSpriteTunnelCover;
    [SerializeField] Sprite mSpriteBridgeMask;
    [SerializeField] Color mColor;

    enum MaskType
    {
        Hidden = 0,
        Bridge,
        TunnelCover,
    }
    MaskType mMaskType;

    //マスクの座標表示に使用
    [SerializeField, Child("MaskAnchor", isGet = true)] Transform mMaskAnchor;

    //マスクの座標非表示に使用
    [SerializeField, Child("MaskHideAnchor", isGet = true)] Transform mMaskHideAnchor;

    [SerializeField, Child("DummySprite", isGet = true)] SpriteRenderer mDummySprite;
    [SerializeField, Child("PositionB", isGet = true)] Transform mPositionB;
    [SerializeField, Child("VolumeLights", isGet = true)] Transform mVolumeLights;

    float mLerpRate;

    void Awake()
    {
        // The placeholder sprite is hidden as soon as the object wakes.
        mDummySprite.gameObject.SetActive(false);
    }



    private void Update()
    {
        // A rate of 0 keeps the light here, 1 puts it at PositionB, and 0.5 puts it midway.
        var lerped_position = Vector3.Lerp(transform.position, mPositionB.position, mLerpRate);

        //マスクごとに描写分ける
        var mask_sprite = mMaskType switch
        {
            MaskType.Bridge => mSpriteBridgeMask,
            _ => mSpriteTunnelCover
        };

        //非表示の時はマスクを隠す位置に置く
        var mask_anchor = mMaskType switch
        {
            MaskType.Hidden => mMaskHideAnchor.position,
            _ => mMaskAnchor.position,
        };


        //光の筒
        Shader.SetGlobalTexture("_ShiftedLightTexture", mSprite.texture);
        Shader.SetGlobalVector("_ShiftedLightPosition", lerped_position);
        Shader.SetGlobalVector("_ShiftedLightSize", mSprite.bounds.size);
        Shader.SetGlobalColor("_ShiftedLightColor", mColor);

        //マスク
        Shader.SetGlobalTexture("_ShiftedLightMaskTexture", mask_sprite.texture);
        // When hidden, the tunnel-cover texture is still sent; only its position at MaskHideAnchor
        // keeps it out of view.
        Shader.SetGlobalVector("_ShiftedLightMaskPosition", mask_anchor);
        Shader.SetGlobalVector("_ShiftedLightMaskSize", mask_sprite.bounds.size);
    }

    /// <summary>
    /// Only the light texture is swapped for the empty sprite's texture; position, size, color and
    /// mask keep their last values.
    /// </summary>
    private void OnDisable()
    {
        //無効化されたら光を消す
        Shader.SetGlobalTexture("_ShiftedLightTexture", mSpriteEmpty.texture);
    }

    public void ToggleToBNow()
    {
        mLerpRate = 1;
        // VolumeLights jumps to the end point here and does not follow mLerpRate during a timed
        // toggle.
        mVolumeLights.position = mPositionB.position;
    }

    public void ToggleToANow()
    {
        mLerpRate = 0;
        mVolumeLights.position = transform.position;
    }

    public async UniTask ToggleToB(float ease_time)
    {
        // The rate follows the callback's normalized time linearly, and the snap afterward sets
        // the exact end value.
        await Task.ForNrm(ease_time, time_nrm => {

            mLerpRate = SoldanexMath.CalcIpLerp(0, 1, time_nrm, eIpType.Linear);

        }, default);

        ToggleToBNow();
    }

    public async UniTask ToggleToA(float ease_time)
    {
        await Task.ForNrm(ease_time, time_nrm => {

            mLerpRate = SoldanexMath.CalcIpLerp(1, 0, time_nrm, eIpType.Linear);

        }, default);

        ToggleToANow();
    }
    public Transform GetMaskAnchor()
    {
        return mMaskAnchor;
    }

    public void StartMaskBridge(out Sprite bridge)
    {
        // Both mask starters hand out the chosen sprite and switch the mask type, which Update
        // uses next frame.
        bridge = mSpriteBridgeMask;
        mMaskType = MaskType.Bridge;
    }

    public void StartMaskTunnelCover(out Sprite cover)
    {
        cover = mSpriteTunnelCover;
        mMaskType = MaskType.TunnelCover;
    }

    public void HideMask()
    {
        mMaskType = MaskType.Hidden;
    }
}
