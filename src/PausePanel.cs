/*
 * Pause menu that records how it was closed, for its caller to read. OnShow raises the yield flag,
 * and pressing Pause again or Continue sets the end type to Continue, clears the flag and hides
 * the panel. Title and Quit open a yes/no dialog with panel control disabled; on Yes they set
 * their end type and clear the flag, on No they hide the dialog and re-enable control. Settings
 * and chapter select hide this panel while their own UI runs. Callers poll IsYield and then read
 * GetEndType.
 */
using UniRx.Async;
using UnityEngine;

public class PausePanel : KuiPanelControl
{
    [SerializeField]
    [Brother("ConfigUiSet", mNullable: true)]
    ConfigUiSet mSettingsUiSet;
    [SerializeField]
    [Brother("YesNoDialogPanel", mNullable: true)]
    YesNoDialogPanel mYesNoPanel;
    [SerializeField]
    [Child("StageSelectButton", mNullable: true)]
    OnPressCaller mStageSelectButton;
    [SerializeField]
    [Brother("ChapterSelectPanel", mNullable: true)]
    ChapterSelectPanel mChapterSelectPanel;
    [SerializeField]
    [Child("ChapterSelectButton", mNullable: true)]
    OnPressCaller mChapterSelectButton;

    [SerializeField]
    [Brother("MenuBackPanel", mNullable: true)]
    KuiComponent mMenuBackPanel;

    /// <summary>
    /// True while the menu is open and waiting; cleared when a choice ends the pause, and IsYield
    /// reports it.
    /// </summary>
    bool mIsYield;

    public enum eEndType
    {
        Continue,
        Title,
        QuitGame,
    }

    private eEndType mEndType;

    protected override void Awake()
    {
        base.Awake();
    }

    public override void OnShow()
    {
        base.OnShow();

        mMenuBackPanel.Show();

        mIsYield = true;
    }

    void Update()
    {
        if (IsVisibleAndStable())
        {
            // Pause is only handled while the flag is still up, so a press after a choice has been
            // made does nothing.
            if (mIsYield && MyInput.gi().GetButtonDown("Pause"))
            {
                // しょーと
                AudioManager.gi().PlayCancelSe();
                mEndType = eEndType.Continue;
                mIsYield = false;

                this.Hide();
                mMenuBackPanel.Hide();
            }
        }
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        if (isPress)
        {
            if (button.name == "ContinueButton")
            {
                AudioManager.gi().PlayCancelSe();
                mEndType = eEndType.Continue;
                mIsYield = false;

                this.Hide();
                mMenuBackPanel.Hide();
            }

            else if (button.name == "SettingsButton")
            {
                AudioManager.gi().PlaySubmitSe();
                this.ShowYieldSettingsPanel().Forget();
            }

            else if (button.name == "TitleButton")
            {
                AudioManager.gi().PlaySubmitSe();
                this.ConfirmAndGoTitle().Forget();
            }

            else if (button.name == "QuitGameButton")
            {
                AudioManager.gi().PlaySubmitSe();
                this.ConfirmAndQuitGame().Forget();
            }

            else if (button.name == "ChapterSelectButton")
            {
                AudioManager.gi().PlaySubmitSe();
                this.StartChapterSelectAndWaitEnd().Forget();
            }

            else
            {
                // Any other button name only plays the disabled sound.
                AudioManager.gi().PlayDisableSe();
            }
        }
    }

    async UniTask ShowYieldSettingsPanel()
    {
        await HideTs();
        await mSettingsUiSet.StartAndWaitEnd();
        await ShowTs();
    }

    public bool IsYield()
    {
        return mIsYield;
    }

    async UniTask ConfirmAndGoTitle()
    {
        this.kuiPanelManager.DisableControl();

        await mYesNoPanel.StartDialog(MyLocalize.Get("MainMessage", "Confirm/Title"));

        // On Yes, panel control stays disabled and the dialog is not hidden here.
        if (mYesNoPanel.IsYes())
        {
            AudioManager.gi().PlaySubmitSe();
            mEndType = eEndType.Title;
            mIsYield = false;
        }
        else
        {
            AudioManager.gi().PlayCancelSe();
            await mYesNoPanel.HideTs();
            this.kuiPanelManager.EnableControl();
        }
    }

    async UniTask ConfirmAndQuitGame()
    {
        this.kuiPanelManager.DisableControl();

        await mYesNoPanel.StartDialog(MyLocalize.Get("MainMessage", "Confirm/QuitGame"));

        if (mYesNoPanel.IsYes())
        {
            AudioManager.gi().PlaySubmitSe();
            this.mEndType = eEndType.QuitGame;
            this.mIsYield = false;
        }
        else
        {
            AudioManager.gi().PlayCancelSe();
            await this.mYesNoPanel.HideTs();
            this.kuiPanelManager.EnableControl();
        }
    }

    async UniTask StartChapterSelectAndWaitEnd()
    {
        await HideTs();
        // If chapter select ends any way other than Cancel, this panel stays hidden and mIsYield
        // and mEndType keep their values.
        if (await mChapterSelectPanel.StartAndWaitEnd() == ChapterSelectPanel.eEndType.Cancel)
        {
            await ShowTs();
        }
    }

    public eEndType GetEndType()
    {
        return mEndType;
    }
}
