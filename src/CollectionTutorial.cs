/*
 * Plays a scripted tutorial. It shows covers, the message window, the monitor and a collection
 * icon in a fixed order, types out four localized messages, and waits for a submit press after
 * each one. Setup hides the monitor immediately so the tutorial can reveal it after the first
 * message. Each step is awaited, so the animations and texts never overlap.
 */
using UniRx.Async;
using KuuGame.Audio;
using TMPro;
using UnityEngine;
using Task = KuuGame.Tasks.Task;

public class CollectionTutorial : CacheBehaviour
{
    [SerializeField, Child("Cover1", true)]
    KuiComponent mCover1;
    [SerializeField, Child("Cover2", true)]
    KuiComponent mCover2;
    [SerializeField, Child("MessageWindow", true)]
    KuiComponent mMessageWindow;
    [SerializeField, Child("MessageWindow/Label", true)]
    TextMeshProUGUI mLabel;
    [SerializeField, Child("MessageWindow/SubmitIcon", true)]
    KuiComponent mSubmitIcon;
    [SerializeField, Child("CollectionIcon", true)]
    KuiComponent mCollectionIcon;
    [SerializeField, Brother("Monitor", true)]
    KuiComponent mMonitor;

    /// <summary>
    /// Characters revealed per unit of KuuTime.Dt. US English and French use the faster 36.
    /// </summary>
    private const float cLogSpeed = 18f;
    private const float cLogSpeedUsEn = 36f;
    private const float cLogSpeedFr = 36f;
    
    public async UniTask StartTutorial()
    {
        // The label is cleared before the window appears, so no old text shows during the show
        // animation.
        mLabel.text = "";

        await Task.WaitAll(
            mCover1.ShowTs(),
            mMessageWindow.ShowTs());

        mLabel.text = MyLocalize.Get("MainMessage", "CollectionTutorial/Message0");
        await TypeWriting();
        await KuuTime.Wait(1f);

        await mMonitor.ShowTs();
        await WaitButton();
        mLabel.text = "";

        await mCollectionIcon.ShowTs();
        mLabel.text = MyLocalize.Get("MainMessage", "CollectionTutorial/Message1");
        await TypeWriting();
        await WaitButton();
        mLabel.text = "";
        await mCollectionIcon.HideTs();

        await Task.WaitAll(
            mCover1.HideTs(),
            mCover2.ShowTs());
        mLabel.text = MyLocalize.Get("MainMessage", "CollectionTutorial/Message2");
        await TypeWriting();
        await WaitButton();

        mLabel.text = "";
        mLabel.text = MyLocalize.Get("MainMessage", "CollectionTutorial/Message3");
        await TypeWriting();
        await WaitButton();
        mLabel.text = "";

        await Task.WaitAll(
            mMessageWindow.HideTs(),
            mCover2.HideTs());
    }

    async UniTask WaitButton()
    {
        // Shows the submit icon, polls submit input on each Update, plays the submit sound, and
        // hides the icon before returning.
        await mSubmitIcon.ShowTs();

        await UniTask.WaitUntil(() =>
        {
            return MyInput.gi().GetSubmitDown();
        }, PlayerLoopTiming.Update);

        AudioManager.gi().PlaySubmitSe();
        await mSubmitIcon.HideTs();

    }

    async UniTask TypeWriting()
    {
        // Hides all text, then waits one frame so the newly assigned text is parsed before its
        // characters are counted.
        mLabel.maxVisibleCharacters = 0;
        await UniTask.Yield(PlayerLoopTiming.Update);
        int max_char_num = GetDisplayedCharacterCount(mLabel);

        var se = AudioManager.gi().Play2dSeLoop(SeList.TerminalTypeLoop, 0.5f);
        float txt_num = 0;

        for (int i = 0; i < 100000; i++)
        {
            // The language is checked on every step, so a language change while typing takes
            // effect at once.
            float log_speed = Global.gi().saveData.IsCurrentLanguage(eLanguage.US_EN) ? cLogSpeedUsEn : Global.gi().saveData.IsCurrentLanguage(eLanguage.FR) ? cLogSpeedFr : cLogSpeed;
            // Accumulates fractional characters. For example, at speed 18 and a Dt of 0.05, 0.9 is
            // added, so a 45-character message needs 50 steps. The loop stops once the clamped
            // count reaches the total, and the loop sound then fades out.
            txt_num += log_speed * KuuTime.Dt;
            txt_num = Mathf.Clamp(txt_num, 0f, max_char_num);

            if (txt_num >= max_char_num)
            {
                mLabel.maxVisibleCharacters = max_char_num;
                break;
            }

            mLabel.maxVisibleCharacters = (int)txt_num;
            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        await KuuAudio.FadeStopAudio(se, 0.1f);
    }

    public void Setup()
    {
        mMonitor.ResetHideNow();
    }

    int GetDisplayedCharacterCount(TextMeshProUGUI text)
    {
        // GetParsedText returns the text without rich-text tags, so the count matches what
        // maxVisibleCharacters reveals.
        string message = text.GetParsedText(); // 置換された文字列を取得
        int characterCount = message.Length;

        return characterCount;
    }
}
