/*
 * Plays the end-credits sequence through a state machine. Awake sets up the credit roll and enters
 * the wait-wipe state, which schedules the credit music 2.5 seconds ahead on the DSP clock and
 * stores that start time. Each frame, Update derives the elapsed music time from the DSP clock and
 * uses it to start the intro timeline and to run the random particles within a time window. The
 * states move from intro to the rolling credits and then to an async task that shows the fin panel
 * and icon. The last state waits for submit and loads the title menu. Start stops the current BGM
 * and records in the stats save data which ending was reached.
 */
using UniRx.Async;
using UnityEngine;

public class EndCreditScene : CacheBehaviour, IUseSm
{
    public bool mIsSleepEnd = false;
    public float mIntroRollDelayTime = 5; 
    public float mCreditRollTime = 80;

    public float mRandomParticleStartTime = 5;
    public float mRandomParticlePlayingTime = 5;

    public float mFinImageIconDelayTime = 3;
    
    public float mToTitleMenuFadeInTime = 4;
    public float mToTitleMenuFadeOutTime = .5f;
    public float mToTitleMenuFadeKeepTime = 0;

    [SerializeField] private CanvasEndCredit mCanvasEndCredit;

    [SerializeField] [Me] private SmKeeperObj mSm;

    [SerializeField] [Me] private AudioSource mCreditMusic;

    private CreditRollCtrl mRollCtrl;
    private double mMusicTime;
    private double mMusicStartTime;
    private double mMusicAddedTime;

    private bool mIsIntroTimelinePlayed;

    private void Awake()
    {
        Global.gi();
        
        mRollCtrl = mCanvasEndCredit.GetCreditRollCtrl();
        mRollCtrl.Init(mIsSleepEnd);
        mCanvasEndCredit.DeactivateRandomParticle();
        Sm.Set(this, ExeWaitWipe);
    }

    public SmKeeper GetSmKeeper()
    {
        return mSm.Get;
    }

    public new void Start()
    {
        //最後のエンディング用音楽に変更
        AudioManager.gi().StopBgm();

        if (mIsSleepEnd)
            StatsSaveData.gi().mIsScenarioEndSleep = true;
        else
            StatsSaveData.gi().mIsScenarioEndGood = true;
    }

    private void Update()
    {
        Sm.Update(this);

        // mMusicStartTime stays 0 until ExeWaitWipe schedules the music, so no timing or effects
        // run before then.
        if (mMusicStartTime != 0)
        {
            // This value is negative until the scheduled start. For example, music scheduled at
            // dspTime 10.0 and read at 8.5 gives -1.5 (plus mMusicAddedTime).
            mMusicTime = AudioSettings.dspTime + mMusicAddedTime - mMusicStartTime;
            if (mMusicTime >= 0 && !mIsIntroTimelinePlayed)
            {
                mCanvasEndCredit.GetIntroTimeline().Play();
                mIsIntroTimelinePlayed = true;
            }

            // With the defaults 5 and 5, TryStartRandomParticle is called on every frame from 5 to
            // 10 seconds, and TryStopRandomParticle on every frame from 10 seconds on.
            if (mMusicTime >= mRandomParticleStartTime && mMusicTime < (mRandomParticleStartTime + mRandomParticlePlayingTime))
            {
                mCanvasEndCredit.TryStartRandomParticle();
            }
            else if (mMusicTime >= mRandomParticleStartTime + mRandomParticlePlayingTime)
            {
                mCanvasEndCredit.TryStopRandomParticle();
            }
        }
    }

    private void ExeWaitWipe()
    {
        if (Sm.IsFirstStep(this))
        {
            // The 2.5 second lead lets PlayScheduled start the clip on the audio clock. The same
            // value goes into mMusicStartTime, so Update's timing matches the audio exactly.
            var playTime = AudioSettings.dspTime + 2.5;
            mCreditMusic.PlayScheduled(playTime);
            mMusicStartTime = playTime;
        }

        // The state moves on only after the level-start easing reports finished; the music is
        // already scheduled by then.
        if (Global.gi().IsLevelStartEasing()) return;

        Sm.Set(this, ExeIntro);
    }

    private void ExeIntro()
    {
        //ロール開始
        if (mMusicTime > mIntroRollDelayTime)
        {
            Sm.Set(this, ExeRollCredit);
        }
    }

    private void ExeRollCredit()
    {
        // Time is counted from the end of the intro delay. With the defaults, music time 45 gives
        // 40, and 40 / 80 = 0.5 of the roll.
        var time = (float) mMusicTime - mIntroRollDelayTime;

        mRollCtrl.ApplyRoll(time / mCreditRollTime);

        // On the frame that crosses the limit, the ratio already passed to ApplyRoll is slightly
        // above 1.
        if (time > mCreditRollTime)
        {
            Sm.SetTask(this, TaskShowFin());
        }
    }

    /// <summary>
    /// The steps run in order: the fin panel, the delay, then the submit icon. Only after all three
    /// does the state move to ExeWaitButton.
    /// </summary>
    private async UniTask TaskShowFin()
    {
        await mCanvasEndCredit.GetFinPanel().ShowTs();
        await KuuTime.Wait(mFinImageIconDelayTime);
        await mCanvasEndCredit.GetFinSubmitIcon().ShowTs();
        Sm.Set(this, ExeWaitButton);
    }

    private void ExeWaitButton()
    {
        // Submit is ignored while a level load is in progress.
        if (Global.gi().IsLoadingLevel()) return;

        if (MyInput.gi().GetSubmitDown())
        {
           AudioManager.gi().PlaySubmitSe();
            Global.gi().MyLoadLevel(
                "TitleMenu",
                (ISceneInitInfo)null,
                (ISceneTransition)null,
                mToTitleMenuFadeInTime,
                mToTitleMenuFadeOutTime,
                mToTitleMenuFadeKeepTime);
        }
    }
}
