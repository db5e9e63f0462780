/*
 * Main in-game UI panel, reached through a static accessor that asks the GameScene singleton for
 * it. Awake activates the first balloon window and the guide and lock-on objects, then registers a
 * character-tween tag handler on every novel message view. It also runs two presentations: a
 * collect notice that allows only one run at a time, and an ending menu that waits for a legacy
 * Animation to finish. Other code fetches message views by novel view type and reads the guide,
 * tips, still and fade components through accessors.
 */
using UniRx.Async;
using Soldanex.Core.NovelEngine;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GameUiPanel : KuiPanelControl
{
    /// <summary>
    /// Goes through the GameScene singleton on each call, so it only works while a GameScene
    /// instance exists.
    /// </summary>
    public static GameUiPanel gi()
    {
        return SingletonMonoBehaviour<GameScene>.Instance.GetGameUiPanel();
    }

    /// <summary>
    /// Groups the message window, its label and the page transform; the values are set in the
    /// inspector through the properties' backing fields.
    /// </summary>
    [System.Serializable]
    public class NovelViewComponents
    {
        [field: SerializeField]
        public KuiComponent MessageWindow { get; private set; }
        [field: SerializeField]
        public Text MessageLabel { get; private set; }
        [field: SerializeField]
        public Transform PageTexture { get; private set; }
    }

    [SerializeField]
    [Brother("CoverUiPanel/CollectNotice", mNullable: true)]
    KuiComponent mCollectNotice;
    [SerializeField]
    [Brother("CoverUiPanel/CollectNotice/Image", mNullable: true)]
    Animator mCollectNoticeIconAnimator;

    [SerializeField]
    [Brother("EndingMenu", mNullable: true)]
    Animation mEndingMenu;

    [Child("MessageWindowBalloon", mNullable: true)]
    [SerializeField]
    TalkBalloon[] mBalloonMessageViews;
    [Child("MessageWindowMonologue", mNullable: true)]
    [SerializeField]
    MonologueMessageView mMonologueMessageView;
    [Child("MessageWindowStill", mNullable: true)]
    [SerializeField]
    StillMessageView mStillMessageView;

    [SerializeField]
    [Parent(mNullable: true)]
    Canvas mCanvas;

    [SerializeField]
    [Child("ActionGuide", mNullable: true)]
    ActionGuideCtrl mActionGuide;
    [SerializeField]
    [Child("LockOnGuide", mNullable: true)]
    LockOnGuideCtrl mLockOnGuide;
    [SerializeField]
    [Child("LockOnEffect", mNullable: true)]
    LockOnEffect mLockOnEffect;
    [SerializeField]
    [Child("ActionTips", mNullable: true)]
    ActionTipsCtrl mActionTips;

    [SerializeField]
    [Child("StillTalkerDummy", mNullable: true)]
    Transform mStillTalkerDummy;

    [SerializeField]
    [Brother("Still", mNullable: true)]
    StillCtrl mStillCtrl;

    [SerializeField]
    [Brother("DemoWipeFade", mNullable: true)]
    FadeEffect mDemoWipeFade;


    protected override void Awake()
    {
        base.Awake();

        // Only index 0 is activated here; the array needs at least one element or this line
        // throws.
        mBalloonMessageViews[0].Window.gameObject.SetActive(true);

        mActionGuide.gameObject.SetActive(true);
        mLockOnGuide.gameObject.SetActive(true);
        mLockOnEffect.gameObject.SetActive(true);

        // Balloon, monologue and still views all get the same handler, so the animated text tags
        // work whichever view shows a message.
        foreach (var view in mBalloonMessageViews)
        {
            RegisterNovelTags(view);
        }
        RegisterNovelTags(mMonologueMessageView);
        RegisterNovelTags(mStillMessageView);
    }

    /// <summary> グルグル、ブルブルのアニメーションタグをセットアップする </summary>
    private static void RegisterNovelTags(SoldanexTMPNovelMessageView view)
    {
        view.RegisterCharTweenTagHandler(NovelTagKeyWord.Instance);
    }


    #region noticeCollect
    /// <summary> noticeCollect の演出 </summary>
    public void NoticeCollect()
    {
        // The default-initialized task counts as completed, so the first call starts at once;
        // later calls made while a notice is still running are dropped, not queued.
        if (!this.mNoticeTask.IsCompleted)
        {
            return;
        }
        this.mNoticeTask = NoticeCollectTask();
    }

    UniTask mNoticeTask;
    /// <summary>
    /// Waits until the scene reports playable, then plays the icon animation, shows the notice,
    /// plays the sound, holds for three seconds and hides it.
    /// </summary>
    async UniTask NoticeCollectTask()
    {
        await UniTask.WaitUntil(() => SingletonMonoBehaviour<GameScene>.Instance.IsPlayable(), PlayerLoopTiming.Update);

        mCollectNoticeIconAnimator.Play("Show");
        await this.mCollectNotice.ShowTs();
        AudioManager.gi().Play2dSe("noticeCollect");

        await SoldanexTime.Wait(3f);
        await this.mCollectNotice.HideTs();

        return;
    }

    #endregion

    #region endingMenu

    /// <summary> エンディングにステージクリアページが表示される演出の再生 </summary>
    public async UniTask ShowEndingMenu()
    {
        // After activation, one frame passes before isPlaying is first polled, so the check does
        // not run in the same frame the object was turned on.
        mEndingMenu.gameObject.SetActive(true);
        // 一瞬待っておく
        await UniTask.Yield(PlayerLoopTiming.Update);

        // アニメーションを Legacy にしてるので、再生が終わるまでループで待つ
        for (int _index = 0; _index < 100000; _index++)
        {
            // The 100000 cap only bounds the wait: at one yield per Update frame, the loop gives
            // up after that many frames even if the animation is still playing.
            if (!mEndingMenu.isPlaying)
            {
                break;
            }

            await UniTask.Yield(PlayerLoopTiming.Update);
        }
    }

    #endregion

    /// <summary>
    /// Yields lazily; Balloon yields every balloon view in array order, and any other enum value
    /// yields nothing.
    /// </summary>
    public IEnumerable<ISoldanexNovelMessageView> GetMessageViews(NovelViewType viewType)
    {
        switch (viewType)
        {
            case NovelViewType.Balloon:
                foreach (var view in mBalloonMessageViews)
                {
                    yield return view;
                }
                break;
            case NovelViewType.Monologue:
                yield return mMonologueMessageView;
                break;
            case NovelViewType.Still:
                yield return mStillMessageView;
                break;
        }
    }

    public ActionGuideCtrl ActionGuide => mActionGuide;

    public ActionTipsCtrl ActionTips => mActionTips;

    public LockOnGuideCtrl LockOnGuide => mLockOnGuide;
    public LockOnEffect LockOnEffect => mLockOnEffect;

    public Transform GetStillTalkerDummy()
    {
        return mStillTalkerDummy;
    }

    public StillCtrl GetStillCtrl()
    {
        return mStillCtrl;
    }

    public FadeEffect GetDemoWipe()
    {
        return mDemoWipeFade;
    }
}
