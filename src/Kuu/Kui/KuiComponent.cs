// Kui: a UI part that eases between hidden and shown over a fixed time (a CanvasGroup on it follows as alpha).
using System;
using System.Collections;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Hidden parts keep their GameObject active (their Update still runs; callers check IsVisible).
/// The easing runs on the UniTask loop, so it also ends for parts under inactive objects.
/// </summary>
public class KuiComponent : CacheBehaviour
{
    const float cEaseTime = 0.2f;

    /// <summary> Shown at Awake instead of hidden (overlays that are always up). </summary>
    [SerializeField]
    protected bool mShowOnAwake;

    bool mIsVisible;
    float mRate; // 0: hidden .. 1: shown
    bool mIsTouched; // Show/Hide came before Awake
    bool mIsRunning;

    protected virtual bool IsShowOnAwake => mShowOnAwake;

    protected virtual void Awake()
    {
        if (!mIsTouched) SetNow(IsShowOnAwake);
    }

    public void Show() => SetVisible(true);
    public void Hide() => SetVisible(false);
    public void ShowOrHide(bool show) => SetVisible(show);
    public void ResetHideNow() => SetNow(false);

    public async UniTask ShowTs()
    {
        Show();
        await WaitForEasedTs();
    }

    public async UniTask HideTs()
    {
        Hide();
        await WaitForEasedTs();
    }

    public IEnumerator HideCr()
    {
        Hide();
        while (IsEasing()) yield return null;
    }

    public async UniTask WaitForEasedTs()
    {
        if (IsEasing()) await UniTask.WaitUntil(() => !IsEasing());
    }

    public bool IsEasing() => mRate != (mIsVisible ? 1f : 0f);
    public bool IsVisible() => mIsVisible;
    public bool IsVisibleAndStable() => mIsVisible && !IsEasing();
    public bool IsShowAndStable() => IsVisibleAndStable();
    public bool IsHideAndStable() => !mIsVisible && !IsEasing();

    /// <summary> Called when the target state flips (at the start of the easing). </summary>
    protected virtual void OnVisibleChanged(bool show) { }
    /// <summary> Keeps the frame loop alive after the easing (panels read input while shown). </summary>
    protected virtual bool IsKeepRunning() => false;
    protected virtual void OnFrame() { }

    void SetVisible(bool show)
    {
        mIsTouched = true;
        if (mIsVisible == show) return;
        mIsVisible = show;
        OnVisibleChanged(show);
        StartRun();
    }

    void SetNow(bool show)
    {
        mIsTouched = true;
        bool changed = mIsVisible != show;
        mIsVisible = show;
        mRate = show ? 1f : 0f;
        ApplyRate();
        if (changed) OnVisibleChanged(show);
        StartRun();
    }

    void StartRun()
    {
        if (!mIsRunning && (IsEasing() || IsKeepRunning())) Run().Forget();
    }

    async UniTask Run()
    {
        mIsRunning = true;
        while (IsEasing() || IsKeepRunning())
        {
            await UniTask.Yield();
            if (this == null) break;
            if (IsEasing())
            {
                mRate = Mathf.Clamp01(mRate + (mIsVisible ? 1f : -1f) * Time.deltaTime / cEaseTime);
                ApplyRate();
            }
            try
            {
                OnFrame();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        mIsRunning = false;
    }

    void ApplyRate()
    {
        var group = GetComponent<CanvasGroup>();
        if (group != null) group.alpha = mRate;
    }
}
