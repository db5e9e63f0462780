/*
 * Shows up to two hint slots, each an action icon beside a localized label. The hints appear only
 * after the same pair has been requested continuously for two seconds. Callers invoke
 * TryKeepShowActionTips every frame while the hints apply, and TryHideActionTips to clear them,
 * which also restarts the delay.
 */
using Kuu;
using UnityEngine;
using UnityEngine.UI;

public class ActionTipsCtrl : CacheBehaviour
{
    [SerializeField, Child("Tips0/Icon")]
    private AActionIconView mTipsIcon0;
    [SerializeField, Child("Tips1/Icon")]
    private AActionIconView mTipsIcon1;
    [SerializeField, Child("Tips0/Label")]
    private Text mTipsLabel0;
    [SerializeField, Child("Tips1/Label")]
    private Text mTipsLabel1;
    [SerializeField, Child("Tips0")]
    private KuiComponent mTips0;
    [SerializeField, Child("Tips1")]
    private KuiComponent mTips1;

    private eActionTips mAction0;
    private eActionTips mAction1;
    private float mActionTipsKeepTime;

    private const float cShowDelayTime = 2f;
    private const float cIconPadding = 3f;
    private const float cTipsPadding = 28f;

    public static ActionTipsCtrl gi()
    {
        return GameUiPanel.gi().ActionTips;
    }

    public void TryKeepShowActionTips(eActionTips action, string actionPath)
    {
        TryKeepShowActionTips(action, actionPath, eActionTips.Non, "");
    }

    public void TryKeepShowActionTips(eActionTips action0, string actionPath0, eActionTips action1, string actionPath1)
    {
        // A different pair hides the slots and restarts the timer, so the delay counts from the
        // latest change.
        if (mAction0 != action0 || mAction1 != action1)
        {
            TryHideActionTips();
            mAction0 = action0;
            mAction1 = action1;
        }

        mActionTipsKeepTime += KuuTime.Dt;
        if (mActionTipsKeepTime < cShowDelayTime)
        {
            return;
        }

        // If only the second slot is used, it moves into the first slot, so a single hint always
        // takes slot 0.
        if (action0 == eActionTips.Non && action1 != eActionTips.Non)
        {
            action0 = action1;
            action1 = eActionTips.Non;
            actionPath0 = actionPath1;
            actionPath1 = "";
        }

        // Paths are assigned through the ActionPath setter, which redraws only when autoUpdate is
        // on.
        mTipsIcon0.AssertThatAutoUpdateIsEnabled();
        mTipsIcon1.AssertThatAutoUpdateIsEnabled();
        mTipsIcon0.ActionPath = actionPath0;
        mTipsIcon1.ActionPath = actionPath1;
        mTips0.ShowOrHide(action0 != eActionTips.Non);
        mTips1.ShowOrHide(action1 != eActionTips.Non);
        // Labels are set before layout because icons and slot 1 are placed by the labels'
        // preferred widths. With label0 100 wide, icon0 sits at x = -103 and slot 1 at x = -128;
        // with slot 0 empty, slot 1 stays at 0.
        mTipsLabel0.text =
            action0 == eActionTips.Non ? "x" : MyLocalize.Get("MainMessage", "Tips/" + action0);
        mTipsLabel1.text =
            action1 == eActionTips.Non ? "x" : MyLocalize.Get("MainMessage", "Tips/" + action1);
        ((RectTransform) mTipsIcon0.transform).anchoredPosition = Vector2.left * (mTipsLabel0.preferredWidth + cIconPadding);
        ((RectTransform) mTipsIcon1.transform).anchoredPosition = Vector2.left * (mTipsLabel1.preferredWidth + cIconPadding);
        ((RectTransform) mTips1.transform).anchoredPosition = action0 == eActionTips.Non ? Vector2.zero : Vector2.left * (mTipsLabel0.preferredWidth + cTipsPadding);
    }

    public void TryHideActionTips()
    {
        mTips0.Hide();
        mTips1.Hide();
        mAction0 = eActionTips.Non;
        mAction1 = eActionTips.Non;
        mActionTipsKeepTime = 0;
    }
}
