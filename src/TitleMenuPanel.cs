/*
 * Runs the title menu: starting or resuming the game, opening settings and chapter select,
 * quitting, and opening a configured URL. OnPress dispatches on the pressed button's GameObject
 * name. The submenu flows hide the title logo and this panel, await the submenu, then show them
 * again. While the panel is visible and stable, Update calls SaveIfNeed every frame.
 */
using KuU.Scripts.UserInterface;
using Kuu;
using UnityEngine;
using UniRx.Async;

public class TitleMenuPanel : KuiPanelControl
{
    protected override void Awake()
    {
        base.Awake();
    }

    private void Update()
    {
        if (IsVisibleAndStable()) Global.gi().SaveIfNeed();
    }

    public override void OnShow()
    {
        base.OnShow();
        // Chapter select is offered only once the stats save data is not empty.
        mChapterSelectButton.gameObject.SetActive(!StatsSaveData.gi().IsEmpty());
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        // Only presses are handled; releases are ignored. The store button plays no submit sound.
        if (isPress)
        {
            switch (button.name)
            {
                case "StartButton":
                    AudioManager.gi().PlaySubmitSe();
                    StartGame().Forget();
                    break;
                case "SettingsButton":
                    AudioManager.gi().PlaySubmitSe();
                    StartSettingsAndWaitEnd().Forget();
                    break;
                case "QuitGameButton":
                    AudioManager.gi().PlaySubmitSe();
                    GlobalBase.QuitApplication();
                    break;
                case "ChapterSelectButton":
                    AudioManager.gi().PlaySubmitSe();
                    StartChapterSelectAndWaitEnd().Forget();
                    break;
                case "SteamStoreButton":
                    Application.OpenURL(mSteamStoreURL);
                    break;
            }
        }
    }

    private async UniTask StartGame()
    {
        // Control is disabled for the rest of the load and is not re-enabled here.
        kuiPanelManager.DisableControl();
        // The three-second BGM fade is passed to both level loads as the scene activation wait
        // task.
        var fadeOutBgmTask = AudioManager.gi().FadeoutBgm(3f);

        // Empty play data starts the Opening scene at stage 0. Otherwise, the level at the highest
        // entered index in Cons.cProductLevels is loaded with a restart entry.
        if (PlaySaveData.gi().IsEmpty())
        {
            var firstStage = GlobalReference.gi().GetStageInfo(0);
            var option = new MyLoadLevelOption
            {
                mWipeInTime = 2f,
                mSceneActivateWaitTask = fadeOutBgmTask,
                mSceneInitInfo = GameSceneInitInfo.MakeForEntryAtFirst(firstStage)
            };
            Global.gi().MyLoadLevel("Opening", option);
        }
        else
        {
            var levelIdx = PlaySaveData.gi().GetEnterLevelIdxMax();
            var levelName = Cons.cProductLevels[levelIdx];
            var option = new MyLoadLevelOption
            {
                mWipeInTime = 2f,
                mSceneActivateWaitTask = fadeOutBgmTask,
                mSceneInitInfo = GameSceneInitInfo.MakeForEntryRestart()
            };
            Global.gi().MyLoadLevel(levelName, option);
        }
    }

    private async UniTask StartSettingsAndWaitEnd()
    {
        await Task.WaitAll(mTitleLogoPanel.HideTs(), HideTs());
        await mSettingsUiSet.StartAndWaitEnd();
        await Task.WaitAll(mTitleLogoPanel.ShowTs(), ShowTs());
    }

    private async UniTask StartChapterSelectAndWaitEnd()
    {
        await Task.WaitAll(mTitleLogoPanel.HideTs(), HideTs());
        // Only Cancel brings the title back; any other end type leaves the logo and this panel
        // hidden.
        if (await mChapterSelectPanel.StartAndWaitEnd() == ChapterSelectPanel.eEndType.Cancel)
        {
            await Task.WaitAll(mTitleLogoPanel.ShowTs(), ShowTs());
        }
    }

    [SerializeField, Brother("TitleLogoPanel")]
    private KuiComponent mTitleLogoPanel;
    [SerializeField, Brother("FadeEffect")]
    private FadeEffect mFade;
    [SerializeField, Brother("ConfigUiSet")]
    private ConfigUiSet mSettingsUiSet;
    [SerializeField, Child("ChapterSelectButton")] 
    private OnPressCaller mChapterSelectButton;
    [SerializeField, Child("SteamStoreButton")] 
    private OnPressCaller mSteamStoreButton;
    [SerializeField, Brother("ChapterSelectPanel")]
    private ChapterSelectPanel mChapterSelectPanel;
    [SerializeField] private string mSteamStoreURL;
}
