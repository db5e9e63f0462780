/*
 * Plays a scripted novel cutscene. StartDemo can show the demo wipe first, then puts the game
 * scene into demo mode and gathers the views for the chosen view type. It wires those views to a
 * message presenter, loads the script and waits for the engine to end. Afterwards it clears the
 * temporary camera, waits for the camera to settle and ends the demo. mNovelTs holds the running
 * wait so that Update can offer a development-only Q-key skip, which mIsSkiped limits to once per
 * run.
 */
using Kuu.Core.NovelEngine;
using UniRx.Async;
using UnityEngine;
using UnityEngine.InputSystem;

public class SceneDemo : CacheBehaviour, IUseStartDemo
{
    public TextAsset mScript;
    public bool mIsUseCinemaBand = true;

    public bool mIsPlayAreaBgmOnEnd = true;

    [SerializeField] private NovelEventer mNovelEventer;
    private bool mIsSkiped = false;
    private UniTask mNovelTs;
    private bool mIsPlayed = false;

    public bool mIsCloseWipeAtStart;

    public override bool InitCache()
    {
        base.InitCache();
        // The component found here replaces the serialized reference.
        mNovelEventer = KuuComp.Get<NovelEventer>(this, this);
        return true;
    }

    private void Update()
    {
        if (KuuDebug.isDevelop && MyInput.gi().GetDebugKeyDown(Key.Q)
                               && !mNovelTs.IsCompleted && !mIsSkiped)
        {
            Skip_Ie();
        }
    }

    private async UniTask Skip_Ie()
    {
        mIsSkiped = true;
        NovelEngine engine = Global.gi().GetPlayingNovelEngine();
        if (KuuDebug.isDevelop)
        {
            Debug.Log("Skiped");
        }

        // The skip suspends the engine that Global reports as playing.
        await engine.SuspendEnd();
    }


    public async UniTask StartDemo(NovelViewType viewType = NovelViewType.Balloon)
    {
        mIsPlayed = true;
        mIsSkiped = false;
        if (mIsCloseWipeAtStart)
        {
            GameScene.Instance.GetGameUiPanel().GetDemoWipe().ShowNow();
        }

        await GameScene.Instance.StartDemo(this,mIsUseCinemaBand);
        if (!mIsPlayAreaBgmOnEnd)
        {
            GameScene.Instance.DisablePlayAreaBgmOnDemoEnd();
        }

        //view
        var panel = GameScene.Instance.GetGameUiPanel();
        var views = NovelViewHelper.GetViews(viewType, panel);
        if (viewType == NovelViewType.Balloon)
        {
            // In Balloon mode, every view is treated as a TalkBalloon, and its position is reset
            // before the script runs.
            foreach (TalkBalloon view in views)
            {
                view.ResetPosition();
            }
        }

        //presenter
        var presenter = new KuuDefaultNovelMessagePresenter();
        presenter.SetViews(views);

        NovelEngine engine = mNovelEventer.LoadNovel(mScript, presenter);
        // Registers this object's name as the value for the gameobject_name key.
        engine.RegisterReplaceTagKeyValue("gameobject_name", gameObject.name);
        // mNovelTs is assigned before the await, so Update sees an incomplete task and allows the
        // skip while the script runs.
        await (mNovelTs = engine.WaitForEnd());
        // Setting mNovelTs to a completed task after the end turns off the skip check in Update.
        mNovelTs = Task.Done;
        MainCamera.gi().poser.ClearTempCamera();
        await MainCamera.gi().poser.WaitForStable();

        await GameScene.Instance.EndDemo(this);
    }

    /// <summary>
    /// Only marks the demo as played; nothing is stopped here.
    /// </summary>
    public void KillAndFlagPlayed()
    {
        mIsPlayed = true;
    }

    public Object GetContext()
    {
        return this;
    }

    public virtual bool IsEndSkipped()
    {
        return false;
    }

    public bool IsPlayed()
    {
        return mIsPlayed;
    }

    public void ReplaceScript(TextAsset script)
    {
        mScript = script;
    }
}
