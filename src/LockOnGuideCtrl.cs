/*
 * Shows a lock-on prompt, with the DoAction icon and a localized label, over a target object.
 * ShowGuide sets the target and tip, and HideGuide clears the enable flag. Update shows, hides and
 * positions the prompt each frame, and turns it off once the target reports that it no longer
 * needs the guide.
 */
using Kuu;
using UnityEngine;
using UnityEngine.UI;

public class LockOnGuideCtrl : CacheBehaviour, ILanguageChangedListener
{
    [SerializeField, Me]
    private KuiComponent mGuide;
    [SerializeField, Child("Model/Icon")]
    private AActionIconView mIcon;
    [SerializeField, Child("Model/Label")]
    private Text mLabel;

    private ActionObjBase mGuideActionObj;
    private eActionTips mActionTips;

    public Vector3 mGuideFixOffset;
    private bool mIsEnableGuide;

    public static LockOnGuideCtrl gi()
    {
        return GameUiPanel.gi().LockOnGuide;
    }

    private void Awake()
    {
        MyLocalize.RegisterLanguageChangedListener(this);
    }

    private void OnDestroy()
    {
        MyLocalize.UnregisterLanguageChangedListener(this);
    }

    public void OnLanguageChanged()
    {
        ApplyText();
    }

    private void Update()
    {
        var isShowGuide = mIsEnableGuide && GameScene.Instance.IsPlayableOrTutorial();

        bool isEnableCanvasPosition = true;
        if (mGuideActionObj != null && mGuideActionObj is HoldableObject
                                && Player.Instance.IsHoldObj(mGuideActionObj as HoldableObject))
        {
            isShowGuide = false;
            isEnableCanvasPosition = false;
        }

        // Show is requested only when IsHideAndStable is true, and Hide only when IsShowAndStable
        // is true, so requests are not repeated every frame.
        if (isShowGuide && mGuide.IsHideAndStable())
        {
            mGuide.Show();
        }
        else if (!isShowGuide && mGuide.IsShowAndStable())
        {
            mGuide.Hide();
        }

        if (mGuideActionObj != null && isEnableCanvasPosition)
        {
            // The horizontal position comes from the lock-on point and the vertical position from
            // the object's transform; z is zero before the fixed offset is added.
            var guidePoint =
                new Vector3(mGuideActionObj.GetLockOnPosition().x, mGuideActionObj.transform.position.y)
                + mGuideFixOffset;
            var vpoint = Camera.main.WorldToViewportPoint(guidePoint);
            var size = new Vector3(480f, 270f, 1f);
            mGuide.transform.localPosition = Vector3.Scale(size, vpoint - Vector3.one * .5f);
        }

        if (mIsEnableGuide && !mGuideActionObj.IsNeedShowLockOnGuide())
        {
            HideGuide();
        }
    }

    private void ApplyText()
    {
        mLabel.text =
            mActionTips == eActionTips.Non ? "x" : MyLocalize.Get("MainMessage", "Tips/" + mActionTips);
    }

    public void ShowGuide(ActionObjBase target, eActionTips tips)
    {
        if (tips != mActionTips)
        {
            mActionTips = tips;
            ApplyText();
            mIcon.ActionPath = "DoAction";
        }

        mGuideActionObj = target;
        mIsEnableGuide = true;
    }

    public void HideGuide()
    {
        mIsEnableGuide = false;
    }

    /// <summary>
    /// True when the prompt is off or showing a different tip, which is exactly when ShowGuide
    /// would change something.
    /// </summary>
    public bool IsNeedChangeOrShowGuide(eActionTips tips)
    {
        return !mIsEnableGuide || mActionTips != tips;
    }
}
