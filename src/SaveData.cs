/*
 * Root save record: play progress, play statistics, display, brightness and input settings, on top
 * of SaveDataBase fields such as language, audio and quality. The constructor builds a complete
 * default version-2 save, and Init then replaces the language with one derived from the system
 * language. UpgradeVersion fills parts missing from saves of version 1 or older. The Reset methods
 * swap in new play or stats instances, and play data can be seeded from a PlaySaveDataInfo asset.
 */
using System;
using System.Collections.Generic;
using Kuu.Controller.InputSystem;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class SaveData : SaveDataBase
{
    public PlaySaveData mPlaySaveData;
    public StatsSaveData mStatsSaveData;
    public bool mIsFullScreen;
    public eResolution mResolution;
    public int mBrightness;
    public List<InputSystemConfig> mInputConfigs;

    
    /// <summary>
    /// Global.gi holds the current save; PlaySaveData.gi and StatsSaveData.gi both reach their data
    /// through here.
    /// </summary>
    public static SaveData gi()
    {
        return Global.gi().saveData;
    }

    public SaveData()
    {
        // New saves start at version 2, so UpgradeVersion's version-1 branch does not apply to
        // them.
        this.mSaveDataVersion = 2;
        mLanguage = eLanguage.Japanese;
        
        this.ResetPlaySaveData();
        this.mStatsSaveData = new StatsSaveData();
        this.mInputConfigs = new();
        ResetGeneralSettingsToDefault();
    }
    
    public override void Init()
    {
        base.Init();
        
        // 現在の言語を設定する処理
        mLanguage = CalcLanguageBySystem();
    }

    public void ResetGeneralSettingsToDefault()
    {
        mAudioSettings = new();
        mIsFullScreen = true;
        mResolution = Global.CalcMaxFitResolutionForDisplay();
        mBrightness = 10;
        mGameQualityLevel = eGameQualityLevel.Medium;
    }

    /// <summary>
    /// Each listed name yields the same default save; any other name yields null, which callers
    /// must check.
    /// </summary>
    public static SaveData MakeNamedSave(string name)
    {
        Debug.LogFormat("Load SaveData[{0}]", name);
        if (name == "AllComplete" ||
            name == "L1" ||
            name == "L2" ||
            name == "L3" ||
            name == "Init")
        {
            return new SaveData();
        }
        else
        {
            return null;
        }
    }
    
    public PlaySaveData GetPlaySaveData()
    {
        return this.mPlaySaveData;
    }

    public StatsSaveData GetStatsSaveData()
    {
        return this.mStatsSaveData;
    }

    public override void UpgradeVersion()
    {
        Debug.Log(string.Format("Upgrade save data version {0} to {1}", this.mSaveDataVersion, 2));
        // Only saves of version 1 or older are checked for missing stats or play data. When either
        // was missing, the resolution is recomputed for the current display.
        if (this.mSaveDataVersion <= 1)
        {
            bool isUpgrade = false;
            if (mStatsSaveData == null)
            {
                mStatsSaveData = new StatsSaveData();
                isUpgrade = true;
            }
            if (this.mPlaySaveData == null)
            {
                ResetPlaySaveData();
                isUpgrade = true;
            }
            if (isUpgrade)
            {
                this.mResolution = Global.CalcMaxFitResolutionForDisplay();
            }
        }

        // The version is stamped even when nothing was filled, so a file saved after this reads as
        // version 2.
        this.mSaveDataVersion = 2;
    }

    public void ResetPlaySaveData()
    {
        mPlaySaveData = new PlaySaveData();
    }

    public void ResetPlaySaveData(PlaySaveDataInfo play_save_data_info)
    {
        mPlaySaveData = new PlaySaveData();
        // The fresh instance is overwritten through CloneFrom, so all six of its values come from
        // the asset.
        play_save_data_info.InfoToData(ref mPlaySaveData);
    }

    public void ResetStatsSaveData()
    {
        mStatsSaveData = new StatsSaveData();
    }
    
    private static eLanguage CalcLanguageBySystem()
    {
        SystemLanguage sys_lang = Application.systemLanguage;
        eLanguage language;
        // Generic and simplified Chinese both map to ZhCn; any unlisted system language falls back
        // to English.
        switch (sys_lang)
        {
            case SystemLanguage.Japanese:
                language = eLanguage.Japanese;
                break;
            case SystemLanguage.English:
                language = eLanguage.English;
                break;
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                language = eLanguage.ZhCn;
                break;
            case SystemLanguage.ChineseTraditional:
                language = eLanguage.ZhTw;
                break;
            case SystemLanguage.French:
                language = eLanguage.French;
                break;
            default:
                language = eLanguage.English;
                break;
        }
        Debug.Log(string.Format("Language initialized to[{0}] by system language[{1}]", language, sys_lang));
        
        return language;
    }
}
