/*
 * Top-level settings menu that opens the general, keyboard or gamepad panel and returns when that
 * panel closes. Each Start...AndWaitEnd method swaps this panel for a sub-panel and waits until
 * the sub-panel is hidden, stable and has cleared its yield flag. It then shows this panel again.
 * mIsYield stays true from OnShow until the close button, and ConfigUiSet polls it to know the
 * whole menu has finished.
 */
using UniRx.Async;
using UnityEngine;

public class ConfigCategoryPanel : KuiPanelControl
{
    [SerializeField, Brother("ConfigGeneralPanel", true)]
    ConfigGeneralPanel mConfigGeneralPanel;
    [SerializeField, Brother("KeyConfigPanel", true)]
    KeyConfigPanel mKeyConfigPanel;
    [SerializeField, Brother("GamepadConfigPanel", true)]
    GamepadConfigPanel mGamepadConfigPanel;
    [SerializeField, Child("GeneralButton", true)] 
    OnPressCaller mGeneralButton;

    public KuiComponent mMenuBackPanel;

    /// <summary>
    /// True while the menu is open, including while a sub-panel is showing. Only the close button
    /// clears it.
    /// </summary>
    bool mIsYield;
    
    public override void OnShow()
    {
        base.OnShow();
        mIsYield = true;
        kuiPanelManager.SetCursorStartButton(mGeneralButton);
        if(mMenuBackPanel)
        {
            mMenuBackPanel.Show();
        }
    }

    void Update()
    {
        if(IsVisibleAndStable())
        {
            // Saves pending changes only while this panel is visible and stable, so settings
            // flagged by a sub-panel's OnHide are written once this panel is back.
            Global.gi().SaveIfNeed();
        }
    }

    public override void OnPress(GameObject button, bool isPress)
    {
        base.OnPress(button, isPress);

        if (isPress)
        {
            // The button name selects the action; any other name gets only the base handling.
            if(button.name=="CloseButton")
            {
                AudioManager.gi().PlayCancelSe();
                mIsYield = false;
                Hide();
                if(mMenuBackPanel)
                {
                    mMenuBackPanel.Hide();
                }
            }
            else if(button.name=="GeneralButton")
            {
                AudioManager.gi().PlaySubmitSe();
                // Forget lets the swap run without blocking the press handler.
                StartGeneralAndWaitEnd().Forget();
            }
            else if(button.name=="PadControlButton")
            {
                AudioManager.gi().PlaySubmitSe();
                StartGamepadConfigAndWaitEnd().Forget();
            }
            else if(button.name == "KeyboardControlButton")
            {
                AudioManager.gi().PlaySubmitSe();
                StartKeyboardConfigAndWaitEnd().Forget();
            }
        }
    }

    async UniTask StartGeneralAndWaitEnd()
    {
        await Kui.HideAndShowPanel(this, mConfigGeneralPanel);
        // A sub-panel clears its yield flag only through its own close button, so a hide that
        // comes from elsewhere keeps this wait going.
        await UniTask.WaitUntil(() => mConfigGeneralPanel.IsHideAndStable() && !mConfigGeneralPanel.IsYield());
        await ShowTs();
    }

    async UniTask StartKeyboardConfigAndWaitEnd()
    {
        await Kui.HideAndShowPanel(this, mKeyConfigPanel);
        await UniTask.WaitUntil(() => mKeyConfigPanel.IsHideAndStable() && !mKeyConfigPanel.IsYield());
        await ShowTs();
    }

    async UniTask StartGamepadConfigAndWaitEnd()
    {
        await Kui.HideAndShowPanel(this, mGamepadConfigPanel);
        await UniTask.WaitUntil(() => mGamepadConfigPanel.IsHideAndStable() && !mGamepadConfigPanel.IsYield());
        await ShowTs();
    }

    public bool IsYield()
    {
        return mIsYield;
    }
}
