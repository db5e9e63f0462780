/*
 * Runs an end-credits sequence. InitCache finds the canvas, and Init takes its credit panel,
 * darkens the screen and idles. StartStaffRoll starts a stage slideshow task alongside the
 * ExeStaffRoll state, which scrolls the credits each time MyUpdate runs. When both the slideshow
 * and the roll are done, TaskShowFin shows the fin panel and page, and ExeWaitButton then loads
 * the title menu on submit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using constant;
using UniRx.Async;

public class StaffRollOld : CacheBehaviour, IUseSm
{
    public float mCreditRollTime;
    [SerializeField, Me(isGet = true)] SmKeeperObj mSm;
    StaffCreditPanelOld mStaffCreditPanel;
    [SerializeField]
    [FormerlySerializedAs("mCanvasStaffRoll")]
    CanvasStaffRollOld mCanvasStaffRollOld;

    UniTask mSceneDemoTask;
    public StageArea[] mStageAreas;

    const float cAreaShowTime = 8;
    const float cAreaEaseTime = 1f;





    /// <summary>
    /// 繋ぎ
    /// </summary>
    public override bool InitCache()
    {
        base.InitCache();

        mCanvasStaffRollOld = SoldanexComp.FindObjectOfTypeSafe<CanvasStaffRollOld>(this);
        return true;
    }

    /// <summary>
    /// シーン化後
    /// </summary>
    public void Init()
    {
        // Needs InitCache to have run first, since it reads mCanvasStaffRollOld.
        mStaffCreditPanel = mCanvasStaffRollOld.GetStaffCreditPanel();
        //最初は暗転させておく
        mCanvasStaffRollOld.GetFadeEffect().ShowNow();

        Sm.Set(this, ExeIdle);
    }

    /// <summary>
    /// 繋ぎ
    /// </summary>
    /// <returns></returns>
    public SmKeeper GetSmKeeper()
    {
        return mSm.Get;
    }

    /// <summary>
    /// ステージとクレジットを自動でスライドショウ再生する
    /// </summary>
    public void StartStaffRoll()
    {
        // The slideshow starts running here; ExeStaffRoll only polls whether it has completed.
        mSceneDemoTask = SceneDemoTask();
        Sm.Set(this, ExeStaffRoll);
    }

    public void MyUpdate()
    {
        Sm.Update(this);
    }

    /// <summary>
    /// ステージを一個ずつ表示する
    /// </summary>
    /// <returns></returns>
    async UniTask SceneDemoTask()
    {
        // The first stage fades in and shows for 8 s; each later stage adds a 1 s fade out and
        // swap. Four stages take 9 + 3 * 10 = 39 s. Only the previous stage is deactivated, so the
        // first stage's active state comes from the scene.
        for (int i = 0; i < mStageAreas.Length; ++i)
        {
            //最初のステージ以外は暗転して前のステージと切り替える
            if (i > 0)
            {
                await mCanvasStaffRollOld.GetFadeEffect().Show(cAreaEaseTime);
                mStageAreas[i - 1].gameObject.SetActive(false);
                mStageAreas[i].gameObject.SetActive(true);
            }

            await mCanvasStaffRollOld.GetFadeEffect().Hide(cAreaEaseTime);

            //表示したまま待つ
            await SoldanexTime.Wait(cAreaShowTime);
        }
    }





    void ExeIdle()
    {
    }



    void ExeStaffRoll()
    {
        if (Sm.IsFirstStep(this))
        {
            AudioManager.gi().PlayBgm(BgmList.LastZipperRollIiCu, -1, false);
        }

        mStaffCreditPanel.UpdateRoll(mCreditRollTime);

        // Both the slideshow and the credit roll must finish, so the slower of the two decides
        // when fin appears.
        if (mSceneDemoTask.IsCompleted && mStaffCreditPanel.IsRollDone(mCreditRollTime))
        {
            Sm.SetTask(this, TaskShowFin());
        }
    }

    /// <summary>
    /// fin文を表示して、
    /// 数秒待って、
    /// 最後のページを表示して、
    /// 決定入力を待つ
    /// </summary>
    /// <returns></returns>
    async UniTask TaskShowFin()
    {
        await mCanvasStaffRollOld.GetFinPanel().ShowTs();

        await SoldanexTime.Wait(3);

        await mCanvasStaffRollOld.GetFinPageTexture().ShowTs();

        Sm.Set(this, ExeWaitButton);
    }

    void ExeWaitButton()
    {
        // Submit input is ignored while a level is loading.
        if (Global.gi().IsLoadingLevel())
        {
            return;
        }

        if (MyInput.gi().GetSubmitDown())
        {
            AudioManager.gi().PlaySubmitSe();
            Global.gi().MyLoadLevel("TitleMenu", null, null);
        }
    }
}
