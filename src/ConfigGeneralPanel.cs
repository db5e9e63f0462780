/*
 * Edits the general settings (language, screen mode, resolution, sound effect and music volume,
 * brightness), writing each change straight into SaveData and applying it at once. Awake copies
 * the saved values into the controls before setting mIsInit, so any change callback reached during
 * seeding returns without writing back. Changes only set mIsNeedSave; the save is requested in
 * OnHide. The defaults button asks through a yes/no dialog while this panel's controls are
 * disabled.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class ConfigGeneralPanel : KuiPanelControl
{
    [SerializeField, Child("LanguageSelector", true)]
    KuiArrowSelector mLanguageSelector;
    [SerializeField, Child("ScreenSelector", true)]
    KuiArrowSelector mScreenSelector;
    [SerializeField, Child("ResolutionSelector", true)]
    KuiArrowSelector mResolutionSelector;
    [SerializeField, Child("SeSlider", true)]
    KuiSlider mSeSlider;
    [SerializeField, Child("BgmSlider", true)]
    KuiSlider mBgmSlider;
    [SerializeField, Child("BrightnessSlider", true)]
    KuiSlider mBrightnessSlider;
    [SerializeField, Child("SeSlider/Label", true)]
    Text mSeLabel;
    [SerializeField, Child("BgmSlider/Label", true)]
    Text mBgmLabel;
    [SerializeField, Child("BrightnessSlider/Label", true)]
    Text mBrightnessLabel;
    [SerializeField, Brother("YesNoDialogPanel", true)]
    YesNoDialogPanel mYesNoPanel;

    bool mIsInit;
    bool mIsYield;
    /// <summary>
    /// Set by every applied change and by a confirmed reset. OnHide consumes it and calls Global
    /// NeedSave once.
    /// </summary>
    bool mIsNeedSave;


    protected override void Awake()
    {
        base.Awake();
        SyncSaveToUiAll();
        mIsInit = true;
    }

    public override void OnShow()
    {
        base.OnShow();

        // 言語設定をカーソル初期位置とする
        kuiPanelManager.SetCursorStartButton(mLanguageSelector);
        // Goes true on show and false only through CloseButton, which ConfigCategoryPanel waits
        // for.
        mIsYield = true;
    }

    public override void OnHide()
    {
        base.OnHide();

        if (mIsNeedSave)
        {
            Global.gi().NeedSave();
            mIsNeedSave = false;
        }
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        base.OnPress(button, isPress);

        if (isPress)
        {
            if (button.name == "CloseButton")
            {
                AudioManager.gi().PlayCancelSe();
                Hide();
                mIsYield = false;
            }
            
            // The two names differ, so at most one of these branches runs.
            if (button.name == "SetDefaultButton")
            {
                AudioManager.gi().PlaySubmitSe();
                ConfirmAndSetDefault().Forget();
            }
        }
    }

    void SyncSaveToUiAll()
    {
        // 初期値を現在値に合わせる

        mLanguageSelector.ResetIdx((int)SaveData.gi().mLanguage);
        // Selector index 0 means full screen and 1 means windowed; OnChangeScreenMode reads it
        // back with Index <= 0.
        mScreenSelector.ResetIdx(SaveData.gi().mIsFullScreen ? 0 : 1);
        mResolutionSelector.ResetIdx((int)SaveData.gi().mResolution);
        // The sliders show volume divided by 10, and the callbacks multiply by 10. For example, a
        // saved 7 shows as 0.7, and a slider at 0.5 saves 5.
        mSeSlider.GetSlider().value = SaveData.gi().mAudioSettings.mSeVolume / 10f;
        mBgmSlider.GetSlider().value = SaveData.gi().mAudioSettings.mBgmVolume / 10f;
        mBrightnessSlider.GetSlider().value = SaveData.gi().mBrightness;

        mSeLabel.text = mSeSlider.GetSlider().value.ToString();
        mBgmLabel.text = mBgmSlider.GetSlider().value.ToString();
        mBrightnessLabel.text = mBrightnessSlider.GetSlider().value.ToString();
    }

    public void OnChangeLanguage()
    {
        if (!mIsInit) return;

        // An index at or past eLanguage.Length logs a warning and leaves the saved language
        // unchanged.
        if (mLanguageSelector.Index >= (int)eLanguage.Length)
        {
            Debug.LogWarningFormat(this, "{0}番目の言語は未定義です", mLanguageSelector.Index);
            return;
        }

        SaveData.gi().mLanguage = (eLanguage)mLanguageSelector.Index;
        // Reapplies localized texts immediately so the new language shows without reopening.
        MyLocalize.ApplyAllLocalizerNow();
        
        mIsNeedSave = true;
    }

    public void OnChangeScreenMode()
    {
        if (!mIsInit) return;

        SaveData.gi().mIsFullScreen = mScreenSelector.Index <= 0;
        // Resolution and screen mode are always applied together, each handler passing the current
        // saved value of the other.
        Global.ApplyResolution(SaveData.gi().mResolution, SaveData.gi().mIsFullScreen);
        mIsNeedSave = true;
    }

    public void OnChangeResolution()
    {
        if (!mIsInit) return;

        SaveData.gi().mResolution = (eResolution)mResolutionSelector.Index;
        Global.ApplyResolution(SaveData.gi().mResolution, SaveData.gi().mIsFullScreen);
        mIsNeedSave = true;
    }

    public void OnChangeSeVolume()
    {
        if (!mIsInit) return;

        SaveData.gi().mAudioSettings.mSeVolume = mSeSlider.GetSlider().value * 10f;
        mSeLabel.text = mSeSlider.GetSlider().value.ToString();
        AudioManager.gi().ApplySettingsToMixer();
        mIsNeedSave = true;
    }

    public void OnChangeBgmVolume()
    {
        if (!mIsInit) return;

        SaveData.gi().mAudioSettings.mBgmVolume = mBgmSlider.GetSlider().value * 10f;
        mBgmLabel.text = mBgmSlider.GetSlider().value.ToString();
        AudioManager.gi().ApplySettingsToMixer();
        mIsNeedSave = true;
    }

    public void OnChangeBrightness()
    {
        if (!mIsInit) return;

        // The cast truncates. For example, 2.7 saves as 2 while the label still shows 2.7.
        SaveData.gi().mBrightness = (int)mBrightnessSlider.GetSlider().value;
        mBrightnessLabel.text = mBrightnessSlider.GetSlider().value.ToString();
        mIsNeedSave = true;
    }

    async UniTask ConfirmAndSetDefault()
    {
        // Controls are disabled before the dialog and re-enabled after it hides, whichever answer
        // is given. On yes, the defaults are written, flagged for saving, pushed back into the
        // controls and applied.
        kuiPanelManager.DisableControl();
        await mYesNoPanel.StartDialog(MyLocalize.Get("MainMessage", "Confirm/SettingsSetDefault"));

        if (mYesNoPanel.IsYes())
        {
            AudioManager.gi().PlaySubmitSe();
            SaveData.gi().ResetGeneralSettingsToDefault();
            mIsNeedSave = true;
            SyncSaveToUiAll();
            Global.gi().ApplySaveSettingsAll();
            await mYesNoPanel.HideTs();
            kuiPanelManager.EnableControl();
        }
        else
        {
            AudioManager.gi().PlayCancelSe();
            await mYesNoPanel.HideTs();
            kuiPanelManager.EnableControl();
        }
    }

    public bool IsYield()
    {
        return mIsYield;
    }
}
