/*
 * Drives a lamp that can be switched bright or dark. Show, Hide, Toggle and the IGate methods
 * switch it at once, while ShowFade and HideFade fade the volume light's color instead. mIsBright
 * is the single state flag. The instant path funnels into OnChangeBright, which sets the lights,
 * volume light object, collider, emission and the synced out-of-area sprites together. The fade
 * path toggles the same parts but tweens the volume light color rather than deactivating it. Start
 * applies the serialized mIsBright once so the scene matches it from the first frame.
 */
using System;

using UnityEngine;

using UniRx.Async;

using DG.Tweening;

public class Lamp : CacheBehaviour, IGate
{
    [SerializeField] private Light[] mLights;
    [SerializeField] [Child("VolumeLight", false)] private SpriteRenderer mVolumeLight;
    [SerializeField] [Child("VolumeLight", false)] private Collider2D mLightCollider;
    [SerializeField] [Child("Lamp_e", false)] private Transform mEmission;
    [SerializeField] private Color mShowColor;

    [SerializeField] [Me(isSetInInspector = true)] private Animator mAnimator = null;

    /// <summary>
    /// Once EnableAlwaysEmission sets this, dimming keeps the emission object active, and nothing
    /// in this class sets it back to false.
    /// </summary>
    private bool mIsAlwaysEmission = false;

    public bool mIsBright = true;

    public SpriteRenderer[] mOutAreaSyncEmissions;

    public bool IsBright { get { return mIsBright; } }

    [SerializeField] [EnumString(typeof(SeList))]
    private string mBrightOnSe = "lampOn";

    void Start()
    {
        OnChangeBright();
    }

    public void ChangeBright(bool is_bright)
    {
        if (is_bright) Show();
        else Hide();
    }

    public void Toggle()
    {
        if (mIsBright)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        // Show and Hide act only on a real state change, so calling Show on a bright lamp does not
        // replay the animator's Show state.
        if (!mIsBright)
        {
            mIsBright = true;
            OnChangeBright();
        }
    }

    public void Hide()
    {
        if (mIsBright)
        {
            mIsBright = false;
            OnChangeBright();
        }
    }

    public void ShowFade()
    {
        if (!mIsBright)
        {
            mIsBright = true;

            if (mLights != null) Array.ForEach(mLights, (l) =>
            {
                l.enabled = true;
            });
            if (!mIsAlwaysEmission && mEmission) mEmission.gameObject.SetActive(true);

            // Unlike OnChangeBright, the fade path never activates or deactivates the volume light
            // object and only moves its color, so the object has to be active already for the fade
            // to be seen.
            if (mVolumeLight != null) FadeVolumeLight(mShowColor);

            if (mLightCollider != null) mLightCollider.enabled = true;
        }
    }
    public void HideFade()
    {
        if (mIsBright)
        {
            mIsBright = false;

            if (mLights != null) Array.ForEach(mLights, (l) => {
                l.enabled = false;
            });
            if (!mIsAlwaysEmission && mEmission) mEmission.gameObject.SetActive(false);

            if (mVolumeLight != null) FadeVolumeLight(Color.clear);

            // レーザーに被弾したままにならないように
            if (mLightCollider != null) mLightCollider.enabled = false;
        }
    }

    public void ChangeColor(Color volumeLightColor, Color lightColor)
    {
        if (mVolumeLight != null)
        {
            mVolumeLight.color = volumeLightColor;
        }

        if(mLights != null)
        {
            foreach(Light lamp in mLights)
            {
                lamp.color = lightColor;
            }
        }
    }

    public void ResetColor()
    {
        // Restores both the volume light and the Light components to mShowColor, the same color
        // ShowFade fades toward.
        ChangeColor(mShowColor, mShowColor);
    }

    #region IGate

    public bool IsOpen()
    {
        return IsBright;
    }

    public async UniTask Open()
    {
        // The sound plays before Show checks the state, so it is heard even when the lamp is
        // already bright.
        AudioManager.gi().Play2dSe(mBrightOnSe, 1f, 1f);
        OpenNoReaction();
    }

    public async UniTask Close()
    {
        CloseNoReaction();
    }

    public void OpenNoReaction()
    {
        Show();
    }

    public void CloseNoReaction()
    {
        Hide();
    }

    #endregion

    #region Function

    private void OnChangeBright()
    {
        if (IsBright)
        {
            if (mAnimator) mAnimator.Play("Show");
            if (mLights != null) Array.ForEach(mLights, (l) => l.enabled = true);
            if (mVolumeLight != null) mVolumeLight.gameObject.SetActive(true);
            if (mLightCollider != null) mLightCollider.enabled = true;
            if (mEmission) mEmission.gameObject.SetActive(true);

            foreach (var sync_emission in mOutAreaSyncEmissions)
            {
                sync_emission.enabled = true;
            }
        }
        else
        {
            if (mAnimator) mAnimator.Play("Hide");
            if (mLights != null) Array.ForEach(mLights, (l) => l.enabled = false);
            if (mVolumeLight != null) mVolumeLight.gameObject.SetActive(false);
            if (mLightCollider != null) mLightCollider.enabled = false;
            if (!mIsAlwaysEmission && mEmission) mEmission.gameObject.SetActive(false);

            foreach (var sync_emission in mOutAreaSyncEmissions)
            {
                sync_emission.enabled = false;
            }
        }
    }

    private Tween mFadeTween = null;
    public void EnableAlwaysEmission()
    {
        mIsAlwaysEmission = true;
    }

    const float cFadeSpeed = 1.2156863f;
    /// <summary>
    /// Duration scales with the alpha distance: a full change from alpha 1 to 0 takes 1 /
    /// cFadeSpeed seconds and a change of 0.5 takes half that, so a fade restarted midway keeps the
    /// same rate.
    /// </summary>
    private void FadeVolumeLight(Color to_color)
    {
        // Kills the running fade so two tweens never write to the color at the same time.
        if (mFadeTween != null && mFadeTween.IsPlaying())
        {
            mFadeTween.Kill();
            mFadeTween = null;
        }

        // The start color is captured here, so a fade that interrupts another continues from
        // whatever color the volume light had reached.
        var start_color = mVolumeLight.color;
        mFadeTween = DOTween.To((t) =>
        {
            mVolumeLight.color = Color.Lerp(start_color, to_color, t);
        }, 0f, 1f, Mathf.Abs(to_color.a - start_color.a) / cFadeSpeed);
        // NOTE: 時間の指定方法
        // あるaに区間[n, c]があるとき、(c - n) / a(一秒間に進む数)
        // よって、color値を管理しているaに対し、差（今回は1）を割ることでaの値で補間され、timescaleの値に、应じた時間で補間できると考える。
    }
    #endregion
}
