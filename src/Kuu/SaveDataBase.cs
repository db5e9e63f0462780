// SaveDataBase: the library part of the save (language, audio volumes, quality, format version).
using UnityEngine;

/// <summary>Volumes as stored by the settings panel: 10 times the slider value, 0..100.</summary>
[System.Serializable]
public class AudioSettingsData
{
    public float mSeVolume = 100f;
    public float mBgmVolume = 100f;
}

[System.Serializable]
public class SaveDataBase
{
    /// <summary>The format version the library's callers write (SaveData sets it in its constructor).</summary>
    const int cCurrentVersion = 2;

    public eLanguage mLanguage = eLanguage.English;
    public AudioSettingsData mAudioSettings = new AudioSettingsData();
    public eGameQualityLevel mGameQualityLevel;
    public int mSaveDataVersion = cCurrentVersion;

    /// <summary>Called once on a first start (no save file yet).</summary>
    public virtual void Init() { }

    public bool IsCurrentLanguage(eLanguage lang) => mLanguage == lang;

    public bool IsOldVersion() => mSaveDataVersion < cCurrentVersion;

    public virtual void UpgradeVersion()
    {
        mSaveDataVersion = cCurrentVersion;
    }
}
