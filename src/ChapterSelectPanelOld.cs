/*
 * Chapter selection panel with no sliding and no confirmation. OnShow hides all pages and shows
 * each unlocked button together with its parent. A chapter press at once resets play save data
 * from that chapter and loads its level. StartAndWaitEnd shows the panel and waits until the close
 * button clears mIsYield, then hides on Cancel or turns control off otherwise.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// チャプター選択パネル
/// </summary>
public class ChapterSelectPanelOld : KuiPanelControl
{
    // field ==================================================


    [SerializeField]
    private ChapterButton[] mChapterButtons = default;

    [SerializeField]
    private Transform[] mStageHolders = default; // チャプター画像のページ


    bool mIsYield;
    /// <summary>
    /// Starts as Selected, the enum's zero value; only the close button sets Cancel.
    /// </summary>
    eEndType mEndType;
    public enum eEndType
    {
        Selected,
        Cancel,
    }



    // virtual method ==================================================

    public override void OnShow()
    {
        base.OnShow();

        // アンロックされているチャプターでボタンを更新する
        RefleshChapterButtons();
    }

    // アンロックされているチャプターでボタンを更新する
    private void RefleshChapterButtons()
    {
        foreach (var holder in mStageHolders)
        {
            holder.gameObject.SetActive(false);
        }

        // Each button's active state follows its unlock check, and only unlocked buttons activate
        // their parent, so a page with none stays hidden.
        foreach (var chapter_button in mChapterButtons)
        {
            var is_unlock = GlobalReference.gi().CalcIsChapterUnlock(chapter_button.mChapterInfo);
            chapter_button.gameObject.SetActive(is_unlock);
            if (is_unlock)
            {
                chapter_button.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        base.OnPress(button, isPress);

        if (isPress)
        {
            if (button.gameObject.name == "CloseButton")
            {
                AudioManager.gi().PlaySubmitSe();
                mIsYield = false;
                mEndType = eEndType.Cancel;

                return;
            }

            if (button.transform.TryGetComponent(out ChapterButton chapter_button)) // チャプターボタン
            {
                AudioManager.gi().PlaySubmitSe();

                // チャプターから開始する
                var chapter_info = chapter_button.mChapterInfo;
                StartFromChapter(chapter_info);
            }
            else // チャプターボタン以外（ありえない）
            {
                AudioManager.gi().PlaySubmitSe();
                Debug.LogErrorFormat("Unreachable code");
            }
        }
    }

    // ===================================================

    public async UniTask<eEndType> StartAndWaitEnd()
    {
        await ShowTs();

        mIsYield = true;
        await UniTask.WaitWhile(() => mIsYield);

        // 決定（戻る以外の場合）はここでフェードアウトしない
        if (mEndType == eEndType.Cancel)
        {
            await HideTs();
        }
        else
        {
            kuiPanelManager.DisableControl();
        }

        return mEndType;
    }

    // ===================================================

    private void StartFromChapter(ChapterInfo info)
    {
        // The reset must come first so that GetEnterLevelIdxMax reads the chapter's data; the
        // result picks the level name from cProductLevels.
        SaveData.gi().ResetPlaySaveData(info.mPlaySaveDataInfo);

        var next_level_index = PlaySaveData.gi().GetEnterLevelIdxMax();
        var next_level_name = Cons.cProductLevels[next_level_index];
        Global.gi().MyLoadLevel(next_level_name, GameSceneInitInfo.MakeForEntryAtChapter(), null);
    }
}
