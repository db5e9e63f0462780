/*
 * Runs the title start-up sequence once from Start. The fade is shown at once, then it waits for
 * Unity's splash screen, starts the logo BGM and optionally plays the intro eyecatch. Finally it
 * shows the title entry panel and attempts the achievement unlocks.
 */
using KuU.Scripts.UserInterface;
using Kuu;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UniRx.Async;

public class TitleScene : CacheBehaviour
{
    private void Awake()
    {
        Global.gi();
        mSubTitleLabel.gameObject.SetActive(false);
    }

    private void Start()
    {
        TaskStartTitle().Forget();
    }

    private async UniTask TaskStartTitle()
    {
        fadeEffect.gameObject.SetActive(true);
        fadeEffect.ShowNow();
        await UniTask.WaitUntil(() => SplashScreen.isFinished);
        AudioManager.gi().PlayBgm(BgmList.Logo2);
        // The eyecatch is turned on under the fade and revealed by the first 0.25 fade-out for the
        // wait of 2. The fade then covers it again, and it is turned off before the final
        // fade-out. With mIsPlayIntro off, the fade is cleared at once.
        if (mIsPlayIntro)
        {
            circleEyecatch.SetActive(true);
            await KuuTime.Wait(1);
            await fadeEffect.Hide(0.25f);
            await KuuTime.Wait(2);
            await fadeEffect.Show(0.25f);
            await KuuTime.Wait(1);
            circleEyecatch.SetActive(false);
            await fadeEffect.Hide(0.25f);
        }
        else
        {
            fadeEffect.HideNow();
            circleEyecatch.SetActive(false);
        }
        await mTitleEntryPanel.ShowTs();
        GlobalReference.gi().TryUnlockScenarioAchievement();
        GlobalReference.gi().TryUnlockCollectAchievement();
    }
    
    [SerializeField]
    private GameObject circleEyecatch;
    [SerializeField]
    private FadeEffect fadeEffect;
    [SerializeField]
    private Text mSubTitleLabel;
    [SerializeField]
    private TitleEntryPanel mTitleEntryPanel;
    [SerializeField] private bool mIsPlayIntro = true;
}
