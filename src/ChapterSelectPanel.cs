/*
 * Chapter selection panel that shows only unlocked chapter buttons and slides their row so the
 * chosen one sits at the slide holder. OnShow rebuilds mSelectableChapters from the unlock check,
 * puts the cursor on the saved chapter and jumps the slide there; hovering a chapter tweens the
 * slide and updates the arrows. A chapter press asks for confirmation, resets play save data from
 * that chapter and loads its level. The close button clears mIsYield, which ends the wait in
 * StartAndWaitEnd. GetButtonAnchorPos pins the cursor to the slide holder for chapter buttons
 * while the row moves under it.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// チャプター選択パネル
/// </summary>
public class ChapterSelectPanel : KuiPanelControl
{
    // field ==================================================


    [SerializeField]
    private ChapterButton[] mChapterButtons = default;

    [SerializeField]
    private Transform[] mStageHolders = default; // チャプター画像のページ

    [SerializeField, Child("SlideHolder")]
    private Transform mSlideHolder = default; // スライド処理の実行者

    /// <summary>
    /// The slide is done by tweening this anchor's localPosition inside the slide holder.
    /// </summary>
    [SerializeField, Child("SlideHolder/Anchor")]
    private Transform mSlideHolderAnchor = default; // スライドさせる対象を子に持つ（相対値をいじるためにできた）

    [SerializeField, Brother("ChapterConfirmPanel")]
    private YesNoDialogPanel mYesNoDialogPanel;

    [SerializeField, Child("IconArrowRight")]
    private Transform mArrowRight = default; // スライドの矢印

    [SerializeField, Child("IconArrowLeft")]
    private Transform mArrowLeft = default; // スライドの矢印

    public KuiComponent mMenuBackPanel;

    private bool mIsYield;

    private eEndType mEndType;

    public enum eEndType
    {
        Selected,
        Cancel,
    }

    /// <summary>
    /// Built once in Awake from all chapter buttons, locked ones included, and read only by
    /// GetButtonAnchorPos.
    /// </summary>
    private HashSet<OnPressCaller> mChapterButtonSet;

    /// <summary>
    /// The tween's lambda reads these fields on each update; mLerpSlide is kept so a new slide can
    /// stop a running one.
    /// </summary>
    private Vector3 mLerpFromPos = Vector3.zero;
    private Vector3 mLerpToPos = Vector3.zero;
    private Tweener mLerpSlide;

    /// <summary>
    /// Rebuilt on each OnShow in the order of mChapterButtons; CtrlSlide uses that order for the
    /// arrows.
    /// </summary>
    private List<OnPressCaller> mSelectableChapters; // アンロックされているチャプターのボタンだけが入っている

    // initialize ==================================================

    protected override void Awake()
    {
        base.Awake();

        // チャプターボタンの集合（スライド処理の挙動を切り替えるイベントで使用する）
        mChapterButtonSet = new HashSet<OnPressCaller>(
            mChapterButtons.ToList().ConvertAll((ChapterButton button) => {
                return button.GetComponent<OnPressCaller>();
            })
        );
    }

    // virtual method ==================================================

    public override void OnShow()
    {
        base.OnShow();

        // アンロックされているチャプターでボタンを更新する
        RefleshChapterButtons();

        // Unity's bool check on the component is false when it is unassigned or destroyed.
        if (mMenuBackPanel)
        {
            mMenuBackPanel.Show();
        }

        // 現在選択しているチャプターまでスライド
        var chapterIdx = PlaySaveData.gi().GetChapterIdx();
        // The saved chapter index is used as an index into unlocked chapters only. Example: with 3
        // unlocked, index 3 or more, or -1 before any chapter is reached, logs a warning and leaves
        // the slide where it was.
        if (0 <= chapterIdx && chapterIdx < mSelectableChapters.Count) // 未アンロックチャプターの場合はスライドしない（最初の開始時など）
        {
            kuiPanelManager.SetCursorStartButton(mSelectableChapters[chapterIdx]);
            CtrlSlide(mSelectableChapters[chapterIdx].gameObject, true);
        }
        else
        {
            Debug.LogWarningFormat(this, $"現在のチャプター番号[{chapterIdx}] がアンロック済みチャプター数[{mSelectableChapters.Count}]以上です");
        }
    }

    // アンロックされているチャプターでボタンを更新する
    private void RefleshChapterButtons()
    {
        mSelectableChapters = new List<OnPressCaller>();

        // All pages are hidden first; a page comes back only when one of its buttons is unlocked
        // and activates its parent.
        foreach (var holder in mStageHolders)
        {
            holder.gameObject.SetActive(false);
        }

        foreach (var chapter_button in mChapterButtons)
        {
            var is_unlock = GlobalReference.gi().CalcIsChapterUnlock(chapter_button.mChapterInfo);
            chapter_button.gameObject.SetActive(is_unlock);
            if (is_unlock)
            {
                chapter_button.transform.parent.gameObject.SetActive(true);
                this.mSelectableChapters.Add(KuuComp.Get<OnPressCaller>(this, chapter_button));
            }
        }
    }

    public override bool OnCursorTryMove(OnPressCaller button_from, Veci2 move)
    {
        // For a button outside the unlocked list, a move with any horizontal part returns false
        // without asking the base class.
        if (mSelectableChapters.Contains(button_from)) // アンロック済チャプターの場合
        {
            return base.OnCursorTryMove(button_from, move);
        }
        else // アンロックされていないチャプターの場合
        {
            // 下以外には動けない
            return move.x == 0 && base.OnCursorTryMove(button_from, move);
        }
    }

    // ボタンにカーソルが乗ったとき
    public override void OnHover(GameObject button, bool hover)
    {
        base.OnHover(button, hover);

        // Only hovering onto a ChapterButton starts a slide, and that slide is animated rather
        // than instant.
        if (hover && button.TryGetComponent(out ChapterButton chapter_button))
        {
            CtrlSlide(button, false);
        }
    }

    // チャプター選択スライドを制御する
    private void CtrlSlide(GameObject chapter_button, bool is_reset)
    {
        // スライド中ならキャンセル
        if (mLerpSlide != null && mLerpSlide.IsActive() && mLerpSlide.IsPlaying())
        {
            // Kill(false) stops the tween where it is, so the new tween starts from the anchor's
            // current position.
            mLerpSlide.Kill(false);
        }

        // 必要な値の計算
        var target_anchor = mSlideHolderAnchor.InverseTransformPoint(chapter_button.transform.position);
        mLerpFromPos = mSlideHolderAnchor.localPosition;
        mLerpToPos = -target_anchor;
        mLerpSlide = DOTween.To((float t) =>
            {
                mSlideHolderAnchor.localPosition = Vector3.Lerp(mLerpFromPos, mLerpToPos, t);
            }
        , 0, 1, 0.2f);
        // Killing with complete set to true jumps to the end position at once; OnShow uses this to
        // skip the animation.
        if (is_reset)
        {
            mLerpSlide.Kill(true);
        }

        // 矢印表示制御
        var cursol_index = mSelectableChapters.IndexOf(KuuComp.Get<OnPressCaller>(this, chapter_button.transform));
        mArrowLeft.gameObject.SetActive(cursol_index != 0);
        mArrowRight.gameObject.SetActive(cursol_index != mSelectableChapters.Count - 1);
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        base.OnPress(button, isPress);

        if (isPress)
        {
            if (button.gameObject.name == "CloseButton")
            {
                AudioManager.gi().PlayCancelSe();

                // Clearing mIsYield ends the wait in StartAndWaitEnd, which then sees Cancel.
                mIsYield = false;
                mEndType = eEndType.Cancel;
                return;
            }

            // Here the ChapterButton is looked up on the pressed object itself, not on its parent.
            if (button.transform.TryGetComponent(out ChapterButton chapter_button)) // チャプターボタン
            {
                AudioManager.gi().PlaySubmitSe();

                // チャプターから開始する
                var chapter_info = chapter_button.mChapterInfo;
                StartFromChapter(chapter_info).Forget();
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
        // mEndType starts as Selected, the enum's zero value, and only the close button sets it to
        // Cancel. On Cancel the panel and the back panel are hidden; otherwise the panel stays
        // visible with control off.
        await ShowTs();

        mIsYield = true;
        await UniTask.WaitWhile(() => mIsYield);

        // 決定（戻る以外の場合）はここでフェードアウトしない
        if (mEndType == eEndType.Cancel)
        {
            await HideTs();

            if (mMenuBackPanel)
            {
                mMenuBackPanel.Hide();
            }
        }
        else
        {
            kuiPanelManager.DisableControl();
        }

        return mEndType;
    }

    // ===================================================

    private async UniTask StartFromChapter(ChapterInfo info)
    {
        // On yes, control is not turned back on here, because a level load follows.
        kuiPanelManager.DisableControl();

        await mYesNoDialogPanel.StartDialog(MyLocalize.Get("MainMessage", "Confirm/StartFromChapter"));
        if (mYesNoDialogPanel.IsYes())
        {
            await mYesNoDialogPanel.HideTs();

            // Save data is reset before GetEnterLevelIdxMax is read, so the level index comes from
            // the chosen chapter's data.
            SaveData.gi().ResetPlaySaveData(info.mPlaySaveDataInfo);

            var next_level_index = PlaySaveData.gi().GetEnterLevelIdxMax();
            var next_level_name = Cons.cProductLevels[next_level_index];

            // The BGM fade task is handed to the load as mSceneActivateWaitTask, tying scene
            // activation to the fade.
            UniTask loadWaitTask = AudioManager.gi().FadeoutBgm();
            MyLoadLevelOption load_option = new MyLoadLevelOption()
            {
                mWipeInTime = 1f,
                mWipeKeepTime = 2f,
                mSceneInitInfo = GameSceneInitInfo.MakeForEntryAtChapter(),
                mSceneActivateWaitTask = loadWaitTask
            };
            Global.gi().MyLoadLevelTs(next_level_name, load_option).Forget();
        }
        else
        {
            await mYesNoDialogPanel.HideTs();

            kuiPanelManager.EnableControl();
        }
    }

    // スライド動作を行うイベント
    //   カーソルを実際の位置に向かって補完する
    public override Vector3 GetButtonAnchorPos(OnPressCaller button_selected)
    {
        // For chapter buttons the cursor target is the fixed slide holder, not the button, so the
        // cursor stays put while the row slides.
        if (mChapterButtonSet.Contains(button_selected))
        {
            return mSlideHolder.position;
        }
        else
        {
            return base.GetButtonAnchorPos(button_selected);
        }
    }
}
