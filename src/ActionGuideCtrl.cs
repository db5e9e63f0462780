/*
 * Shows a floating prompt, with an action icon and a localized label, beside a world object the
 * player can act on. Callers set the target and tip type through ShowGuide and clear them with
 * HideGuide. Update then decides every frame whether the prompt is visible and moves it to follow
 * the target on screen, and the label is re-localized whenever the language changes.
 */
using Kuu;
using UnityEngine;
using UnityEngine.UI;

public class ActionGuideCtrl : CacheBehaviour, ILanguageChangedListener
{
    [SerializeField, Me]
    private KuiComponent mGuide;
    [SerializeField, Child("Model/Icon")]
    private AActionIconView mIcon;
    [SerializeField, Child("Model/Label")]
    private Text mLabel;
    [SerializeField, Child("Model")]
    private Animator mAnim;

    private Transform mGuideTarget;
    private MonoBehaviour mGuideActionObj;
    private Vector3 mGuideOffset;
    private eActionTips mActionTips;

    public Vector3 mGuideFixOffset;
    private bool mIsEnableGuide;

    public static ActionGuideCtrl gi()
    {
        return GameUiPanel.gi().ActionGuide;
    }

    private void Awake()
    {
        MyLocalize.RegisterLanguageChangedListener(this);
    }

    private void OnDestroy()
    {
        MyLocalize.UnregisterLanguageChangedListener(this);
    }

    private void Update()
    {
        // With no target, the point is the world origin; the same point drives the proximity test
        // against the player.
        var guidePoint = mGuideTarget != null ? mGuideTarget.position + mGuideOffset + mGuideFixOffset : Vector3.zero;
        var isShowGuide = mIsEnableGuide && GameScene.Instance.IsPlayableOrTutorial()
                                         && ActorUtil.CalcIsNear(Player.Instance, guidePoint);

        bool isEnableCanvasPosition = true;
        // While the player holds the target object, the prompt is hidden and stops following it.
        if(mGuideActionObj != null && mGuideActionObj is HoldableObject
            && Player.Instance.IsHoldObj(mGuideActionObj as HoldableObject))
        {
            isShowGuide = false;
            isEnableCanvasPosition = false;
        }

        // Show and Hide are called only when visibility changes, not every frame.
        if (isShowGuide && !mGuide.IsVisible())
        {
            mGuide.Show();
        }
        else if (!isShowGuide && mGuide.IsVisible())
        {
            mGuide.Hide();
        }

        if (mGuideTarget != null && isEnableCanvasPosition)
        {
            var vpoint = Camera.main.WorldToViewportPoint(guidePoint);
            var size = new Vector3(480f, 270f, 1f);
            // Viewport coordinates run from 0 to 1. Subtracting 0.5 centres them, and scaling maps
            // them into a 480 by 270 local space: viewport (1, 1) lands at (240, 135) and the
            // screen centre at (0, 0).
            mGuide.transform.localPosition = Vector3.Scale(size, vpoint - Vector3.one * .5f);
        }
    }

    public void ShowGuide(MonoBehaviour target, eActionTips tips)
    {
        ShowGuide(target, tips, Vector3.zero);
    }

    public void ShowGuide(MonoBehaviour target, eActionTips tips, Vector3 offset, bool is_top = false)
    {
        // Label, icon path and animation refresh only when the tip type changes, so a new is_top
        // value with the same tips has no effect.
        if (tips != mActionTips)
        {
            mActionTips = tips;
            ApplyText();
            mIcon.ActionPath = mActionTips switch
            {
                eActionTips.Non => "",
                eActionTips.Collection => "Collection",
                eActionTips.UnHold => "CancelAction",
                eActionTips.UnGrab => "CancelAction",
                eActionTips.Move => "", // Insufficient between DoAction & CancelAction...
                eActionTips.MoveRun => "", // Insufficient between DoAction & CancelAction...
                eActionTips.LightUp => "",
                _ => "DoAction",
            };
            mAnim.Play(tips == eActionTips.MoveRun ? "GuideMove" : tips == eActionTips.Move ? "GuideMove" : tips == eActionTips.LightUp ? "GuideLightUp" :  is_top ? "GuideButtonTop" : "GuideButton");
        }

        mGuideActionObj = target;
        // target must not be null, because its transform is read here.
        mGuideTarget = target.transform;
        mGuideOffset = offset;
        mIsEnableGuide = true;
    }

    public void TryShowGuide(MonoBehaviour target, eActionTips tips)
    {
        TryShowGuide(target, tips, Vector3.zero);
    }

    public void TryShowGuide(MonoBehaviour target, eActionTips tips, Vector3 offset, bool is_top = false)
    {
        ShowGuide(target, tips, offset, is_top);
    }

    public void HideGuide()
    {
        // Only clears the flag; the target is kept, and Update hides the prompt on the next frame.
        mIsEnableGuide = false;
    }

    private void ApplyText()
    {
        // Non shows a placeholder "x"; other tips look up "Tips/" plus the enum name in the
        // MainMessage table.
        mLabel.text =
            mActionTips == eActionTips.Non ? "x" : MyLocalize.Get("MainMessage", "Tips/" + mActionTips);
    }

    public void OnLanguageChanged()
    {
        ApplyText();
    }
}
