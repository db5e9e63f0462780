/*
 * Title screen entry panel. Showing it also shows the logo, and once it is visible and stable any
 * key press plays the submit sound and swaps this panel for the title menu.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TitleEntryPanel : KuiPanelControl
{
    [SerializeField]
    [Brother("TitleMenuPanel", mNullable: true)]
    TitleMenuPanel mMenuPanel;

    [SerializeField]
    [Brother("TitleLogoPanel", mNullable: true)]
    KuiComponent mTitleLogo;

    public override void OnShow()
    {
        base.OnShow();

        this.mTitleLogo.Show();
    }

    private void Update()
    {
        if (this.IsVisibleAndStable())
        {
            // Uses the legacy Input class, so any key or mouse button press counts.
            if (Input.anyKeyDown)
            {
                AudioManager.gi().Play2dSe(SeList.Submit);
                Kui.HideAndShowPanel(this, this.mMenuPanel).Forget();
            }
        }
    }
}
