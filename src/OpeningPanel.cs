/*
 * Plays the opening sequence and then loads the first stage. After a fade-in and the BGM start, it
 * types out each localized Opening message one character at a time, pauses, and clears it. It then
 * fades to a slideshow that blends each scenario image over the previous one. Finally it fades out
 * the BGM and the screen, plays a sound and loads stage 0 with first-entry init info.
 */
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class OpeningPanel : CacheBehaviour
{
    public float mMessageWaitTime = 2f;
    public float mMessageHiddenTime = 2f;
    public float mMessageLogSpeed = 10f;
    public float mMessageLogSpeedUsEn = 20f;
    public float mImageWaitTime = 2f;
    public float mImageFadeTime = 0.5f;

    public int mMessageNum = 6;

    public Sprite[] mScenarioImages;

    [SerializeField]
    private Image mImageBase;
    [SerializeField]
    private Image mImageOver;
    [SerializeField]
    private Text mMessageLabel;
    [SerializeField]
    private FadeEffect mFade;

    public override bool InitCache()
    {
        mImageBase = this.GetChild<Image>("ImageBase");
        mImageOver = this.GetChild<Image>("ImageOver");
        mMessageLabel = this.GetChild<Text>("MessageLabel");

        mFade = this.GetChild<FadeEffect>(this.transform.parent, "FadeEffect");

        return true;
    }

    private void Start()
    {
        // The return value is discarded.
        Global.gi();

        Opening().Forget();
    }

    async UniTask Opening()
    {
        // Characters per second for the typewriter effect; US English uses its own speed.
        float log_speed =
            Global.gi().saveData.IsCurrentLanguage(eLanguage.usEn) ? mMessageLogSpeedUsEn : mMessageLogSpeed;

        // 少し待ってからフェードイン
        await SoldanexTime.Wait(1f);

        Global.gi();

        mMessageLabel.text = "";
        await mFade.Hide(2);

        AudioManager.gi().PlayBgm(BgmList.BGM_OpeningMain2);

        await SoldanexTime.Wait(mMessageHiddenTime);

        for (int msg = 0; msg < mMessageNum; msg++)
        {
            var message = MyLocalize.Get("MainMessage", "Opening/" + msg.ToString());

            float message_show_num = 0f;

            // The large cap only bounds the loop, which normally ends once the whole message is
            // shown; an empty message exits on the first pass because show_num 0 equals its
            // length.
            for (int _safe_index = 0; _safe_index < 10000000; _safe_index++)
            {
                // Adds fractional characters from the frame delta. At 10 characters per second and
                // 0.016 s per frame, about 0.16 is added each frame, so a new character appears
                // roughly every six frames.
                message_show_num += log_speed * TimeManager.gi().GetDeltaTime();
                int show_num = Mathf.Min((int)message_show_num, message.Length);
                mMessageLabel.text = message.Substring(0, show_num);

                if (show_num >= message.Length)
                {
                    break;
                }

                await UniTask.Yield(PlayerLoopTiming.Update);
            }

            await SoldanexTime.Wait(mMessageWaitTime);

            mMessageLabel.text = "";

            await SoldanexTime.Wait(mMessageHiddenTime);
        }

        await mFade.Show(0.25f);

        mImageOver.gameObject.SetActive(true);
        mImageBase.gameObject.SetActive(true);
        mMessageLabel.gameObject.SetActive(false);

        // The first image is shown fully opaque on the over layer; mScenarioImages must hold at
        // least one sprite.
        mImageOver.sprite = mScenarioImages[0];
        mImageOver.color = Color.white;

        await mFade.Hide(0.25f);

        await SoldanexTime.Wait(mImageWaitTime);

        // 1 個目から交互に表示して見せていく
        for (int img = 1; img < mScenarioImages.Length; img++)
        {
            // The previous image sits on the base layer while the next fades in on top, using the
            // callback's normalized value as its alpha.
            mImageBase.sprite = mScenarioImages[img - 1];
            mImageOver.sprite = mScenarioImages[img];
            mImageOver.color = new Color(1f, 1f, 1f, 0);

            await Task.ForNrm(mImageFadeTime, (time_nrm) => mImageOver.color = new Color(1f, 1f, 1f, time_nrm) );

            await SoldanexTime.Wait(mImageWaitTime);
        }

        // BGM を落として
        await AudioManager.gi().FadeoutBgm(3);

        AudioManager.gi().Play2dSe("fallSpaceship", 0.5f, 1);

        // フェードアウト
        await mFade.Show(3);

        StageInfo	stageInfo;

		// The stage at index 0 is the one entered.
		stageInfo = GlobalReference.gi().GetStageInfo(0);

        Global.gi().MyLoadLevel(stageInfo.name, GameSceneInitInfo.MakeForEntryAtFirst(stageInfo));
    }
}
