// GlobalBase: the persistent core behind Global (save data access, level loading with wipes and scene init info, quit).
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>Data handed to the next scene by MyLoadLevel.</summary>
public interface ISceneInitInfo { }

/// <summary>A custom look for a level change.</summary>
public interface ISceneTransition { }

/// <summary>How MyLoadLevel covers the screen and when it activates the new scene.</summary>
public class MyLoadLevelOption
{
    public ISceneInitInfo mSceneInitInfo;
    /// <summary>Seconds to cover the screen, then to keep it covered before the load.</summary>
    public float mWipeInTime = 0.5f;
    public float mWipeKeepTime = 0f;
    /// <summary>Seconds to uncover the new scene (the level start easing).</summary>
    internal float mWipeOutTime = 0.5f;
    /// <summary>The load waits for this task after the wipe.</summary>
    public UniTask mSceneActivateWaitTask;
}

/// <summary>Base of the global references object that Global keeps as a child.</summary>
public class GlobalReferenceBase : CacheBehaviour { }

public class GlobalBase : CacheBehaviour
{
    /// <summary>The running global object (set in Awake; Global.gi() is still null during its Awake).</summary>
    internal static GlobalBase sInstance;
    public static bool isApplicationQuit { get; private set; }

    public GlobalUi mGlobalUi;
    public virtual SaveDataBase SaveDataBase => null;

    bool mIsLoadingLevel;
    bool mIsLevelStartEasing;
    ISceneInitInfo mSceneInitInfo;
    string mSceneInitInfoLevel;
    internal string mWindowTitle;

    internal static SaveDataBase CurrentSaveData => sInstance != null ? sInstance.SaveDataBase : null;

    protected virtual void Awake()
    {
        sInstance = this;
        isApplicationQuit = false;
    }

    protected virtual void Update() { }

    void OnApplicationQuit() => isApplicationQuit = true;

    public static void QuitApplication()
    {
        isApplicationQuit = true;
        Application.Quit();
    }

    public void ChangeWindowTitle(string title)
    {
        mWindowTitle = title;
        Debug.Log("Window title: " + title);
    }

    public string GetLevelName() => SceneManager.GetActiveScene().name;
    public bool IsLoadingLevel() => mIsLoadingLevel;
    public bool IsLevelStartEasing() => mIsLevelStartEasing;

    public NovelEngine GetPlayingNovelEngine() => NovelEngine.FindPlaying();

    /// <summary>The info handed with the load of the current scene; default when none or of another type.</summary>
    public T TryGetSceneInitInfo<T>()
    {
        if (mSceneInitInfoLevel != GetLevelName()) return default;
        return mSceneInitInfo is T t ? t : default;
    }

    public void MyLoadLevel(string level_name, ISceneInitInfo init_info = null, ISceneTransition transition = null,
        float fade_in_time = 0.5f, float fade_out_time = 0.5f, float fade_keep_time = 0f)
    {
        MyLoadLevel(level_name, new MyLoadLevelOption
        {
            mSceneInitInfo = init_info,
            mWipeInTime = fade_in_time, mWipeOutTime = fade_out_time, mWipeKeepTime = fade_keep_time,
        });
    }

    public void MyLoadLevel(string level_name, MyLoadLevelOption option) => MyLoadLevelTs(level_name, option).Forget();

    /// <summary>Covers the screen, waits, loads the scene with the info, then uncovers it; ends when all is done.</summary>
    public async UniTask MyLoadLevelTs(string level_name, MyLoadLevelOption option)
    {
        option ??= new MyLoadLevelOption();
        if (mIsLoadingLevel)
        {
            Debug.LogWarningFormat(this, "MyLoadLevel[{0}] ignored: a level is already loading", level_name);
            return;
        }
        mIsLoadingLevel = true;
        try
        {
            await Wipe(0f, 1f, option.mWipeInTime);
            await KuuTime.Wait(option.mWipeKeepTime);
            if (!option.mSceneActivateWaitTask.IsCompleted) await option.mSceneActivateWaitTask;

            mSceneInitInfo = option.mSceneInitInfo;
            mSceneInitInfoLevel = level_name;
            Debug.Log("Load level: " + level_name);
            SceneManager.LoadScene(level_name);
            // The load happens at the end of this frame.
            await UniTask.WaitUntil(() => GetLevelName() == level_name);
            await UniTask.Yield();

            mIsLevelStartEasing = true;
            await Wipe(1f, 0f, option.mWipeOutTime);
        }
        finally
        {
            mIsLevelStartEasing = false;
            mIsLoadingLevel = false;
        }
    }

    async UniTask Wipe(float from, float to, float time)
    {
        for (float t = 0f; t < time; t += Time.deltaTime)
        {
            SetWipe(Mathf.Lerp(from, to, t / time));
            await UniTask.Yield();
        }
        SetWipe(to);
    }

    void SetWipe(float rate)
    {
        if (mGlobalUi != null) mGlobalUi.SetWipeRate(rate);
    }
}
