// AudioManager (BGM and sound effects with the save's volumes), Se2d (one playing sound effect) and KuuAudio (fades).
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Global audio, made on demand. Clips: Resources "Sound/Bgm/&lt;name&gt;" and "Sound/Se/&lt;name&gt;".
/// A source's volume = the track or call volume x the settings volume (mAudioSettings, 0..100).
/// </summary>
public class AudioManager : SingletonBehaviourCreateDontDestroy<AudioManager>
{
    AudioSource mBgmSource;
    string mBgmName = "";
    float mBgmVolume = 1f;      // ChangeBgmVolume
    float mBgmFade = 1f;        // fade in/out rate
    int mBgmSerial;             // a new play/stop ends running fades
    float mSeMaster = 1f, mBgmMaster = 1f;
    readonly List<Se2d> mSes = new List<Se2d>();

    AudioSource BgmSource
    {
        get
        {
            if (mBgmSource == null)
            {
                var go = new GameObject("Bgm");
                go.transform.SetParent(transform, false);
                mBgmSource = go.AddComponent<AudioSource>();
            }
            return mBgmSource;
        }
    }

    static bool IsNone(string name) => string.IsNullOrEmpty(name) || name == "Non" || name == "none" || name == "_none";
    static string SeName(SeList se) => se == SeList.Non ? null : se.ToString();

    /// <summary>Applies the save's SE and BGM volumes (read through the running GlobalBase, also during Global.Awake).</summary>
    public void ApplySettingsToMixer()
    {
        var settings = GlobalBase.CurrentSaveData?.mAudioSettings;
        mSeMaster = settings != null ? Mathf.Clamp01(settings.mSeVolume / 100f) : 1f;
        mBgmMaster = settings != null ? Mathf.Clamp01(settings.mBgmVolume / 100f) : 1f;
        ApplyBgmVolume();
        mSes.RemoveAll(s => s == null);
        foreach (var se in mSes) se.ApplyVolume(mSeMaster);
    }

    void ApplyBgmVolume() => BgmSource.volume = mBgmVolume * mBgmFade * mBgmMaster;

    // ---- BGM ----

    public void PlayBgm(BgmList bgm, float fade_time = -1f, bool is_restart = false) => PlaySimpleLoopBgm(bgm.ToString(), fade_time, is_restart);

    /// <summary>Loops the clip, fading in over fade_time when it is above 0. The same BGM keeps playing unless is_restart.</summary>
    public void PlaySimpleLoopBgm(string bgm, float fade_time = -1f, bool is_restart = false)
    {
        if (IsNone(bgm))
        {
            StopBgm();
            return;
        }
        int serial = ++mBgmSerial;
        if (!is_restart && bgm == mBgmName)
        {
            if (mBgmFade < 1f) FadeBgm(mBgmFade, 1f, fade_time > 0f ? fade_time : 0.5f, serial).Forget();
            return;
        }
        var src = BgmSource;
        src.Stop();
        src.clip = Resources.Load<AudioClip>("Sound/Bgm/" + bgm);
        src.loop = true;
        mBgmName = bgm;
        mBgmVolume = 1f;
        mBgmFade = fade_time > 0f ? 0f : 1f;
        ApplyBgmVolume();
        src.Play();
        if (fade_time > 0f) FadeBgm(0f, 1f, fade_time, serial).Forget();
    }

    public void StopBgm()
    {
        ++mBgmSerial;
        BgmSource.Stop();
        mBgmName = "";
        mBgmFade = 1f;
    }

    /// <summary>Fades the BGM out over time (1 s when below 0) and stops it; ends when the fade ends.</summary>
    public UniTask FadeoutBgm(float time = 1f)
    {
        if (mBgmName.Length == 0) return UniTask.CompletedTask;
        if (time < 0f) time = 1f;
        return FadeoutBgmCore(time, ++mBgmSerial);
    }

    async UniTask FadeoutBgmCore(float time, int serial)
    {
        await FadeBgm(mBgmFade, 0f, time, serial);
        if (serial == mBgmSerial) StopBgm();
    }

    async UniTask FadeBgm(float from, float to, float time, int serial)
    {
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            mBgmFade = Mathf.Lerp(from, to, t / time);
            ApplyBgmVolume();
            await UniTask.Yield();
            if (serial != mBgmSerial) return;
        }
        mBgmFade = to;
        ApplyBgmVolume();
    }

    /// <summary>Fades out unless bgm is what plays now (so PlayBgm(bgm) next goes on without a break).</summary>
    public UniTask FadeoutBgmIfNeed(BgmList bgm) => FadeoutBgmIfNeed(bgm.ToString());

    public UniTask FadeoutBgmIfNeed(string bgm)
    {
        if (!IsNone(bgm) && bgm == mBgmName) return UniTask.CompletedTask;
        return FadeoutBgm();
    }

    public float GetBgmVolume() => mBgmVolume;

    public void ChangeBgmVolume(float volume)
    {
        mBgmVolume = volume;
        ApplyBgmVolume();
    }

    // ---- SE ----

    Se2d CreateSe(string se, float volume, float pitch, bool loop, bool play, bool direct)
    {
        if (IsNone(se)) return null;
        var go = new GameObject("Se_" + se);
        go.transform.SetParent(transform, false);
        var src = go.AddComponent<AudioSource>();
        src.clip = Resources.Load<AudioClip>("Sound/Se/" + se);
        src.loop = loop;
        src.pitch = pitch;
        var se2d = go.AddComponent<Se2d>();
        float life = loop || direct || src.clip == null ? -1f : Mathf.Max(src.clip.length / Mathf.Max(pitch, 0.01f), 0.1f);
        se2d.Setup(src, volume, mSeMaster, life, loop);
        mSes.RemoveAll(s => s == null);
        mSes.Add(se2d);
        if (play) src.Play();
        return se2d;
    }

    public void Play2dSe(SeList se, float volume = 1f, float pitch = 1f) => Play2dSe(SeName(se), volume, pitch);
    public void Play2dSe(string se, float volume = 1f, float pitch = 1f) => CreateSe(se, volume, pitch, false, true, false);

    /// <summary>A looping sound; the caller stops it (AudioSource.Stop) and it is then removed.</summary>
    public AudioSource Play2dSeLoop(SeList se, float volume = 1f, float pitch = 1f) => CreateSe(SeName(se), volume, pitch, true, true, false)?.GetAudioSource();

    public void Play3dSe(SeList se, Vector3 pos, float volume = 1f, float pitch = 1f)
    {
        var se2d = CreateSe(SeName(se), volume, pitch, false, true, false);
        if (se2d != null) se2d.transform.position = pos;
    }

    /// <summary>A sound set up but not started: the caller plays it (e.g. PlayScheduled).</summary>
    public Se2d Pop2dDirect(SeList se, float volume) => CreateSe(SeName(se), volume, 1f, false, false, true);

    public void PlaySubmitSe() => Play2dSe(SeList.Submit);
    public void PlayCancelSe() => Play2dSe("Cancel");
    public void PlayDisableSe() => Play2dSe("Disable");

    public void StopAll2dSeLoop()
    {
        mSes.RemoveAll(s => s == null);
        foreach (var se in mSes.ToArray())
        {
            if (!se.IsLoop) continue;
            se.GetAudioSource().Stop();
            mSes.Remove(se);
            Destroy(se.gameObject);
        }
    }
}

/// <summary>One sound effect object: removed when its time is up, or (loops and direct ones) once stopped after playing.</summary>
public class Se2d : CacheBehaviour
{
    AudioSource mSource;
    float mVolume = 1f;
    float mLife = -1f;
    bool mHasPlayed;
    internal bool IsLoop { get; private set; }

    internal void Setup(AudioSource src, float volume, float master, float life, bool loop)
    {
        mSource = src;
        mVolume = volume;
        mLife = life;
        IsLoop = loop;
        ApplyVolume(master);
    }

    internal void ApplyVolume(float master)
    {
        if (mSource != null) mSource.volume = mVolume * master;
    }

    public AudioSource GetAudioSource() => mSource;

    void Update()
    {
        if (mLife >= 0f)
        {
            mLife -= Time.deltaTime;
            if (mLife <= 0f) Destroy(gameObject);
        }
        else if (mSource == null || (mHasPlayed && !mSource.isPlaying)) Destroy(gameObject);
        else if (mSource.isPlaying) mHasPlayed = true;
    }
}

public static class KuuAudio
{
    /// <summary>Fades the source out over time, then stops it keeping its position and volume (a later Play resumes).</summary>
    public static void FadePauseAudio(AudioSource src, float time) => FadePause(src, time).Forget();

    static async UniTask FadePause(AudioSource src, float time)
    {
        if (src == null) return;
        float volume = src.volume;
        await Fade(src, volume, time);
        if (src == null) return;
        float pos = src.time;
        src.Stop();
        src.time = pos;
        src.volume = volume;
    }

    /// <summary>Fades the source out over time and stops it; ends when stopped.</summary>
    public static async UniTask FadeStopAudio(AudioSource src, float time = 0.5f)
    {
        if (src == null) return;
        await Fade(src, src.volume, time);
        if (src != null) src.Stop();
    }

    static async UniTask Fade(AudioSource src, float from, float time)
    {
        for (float t = 0f; t < time && src != null; t += Time.deltaTime)
        {
            src.volume = Mathf.Lerp(from, 0f, t / time);
            await UniTask.Yield();
        }
    }
}
