/*
 * Shows a UI marker over a locked-on ActionObjBase, picking one of three child effects by
 * LockOnType and following the target on screen every frame. LockOn stores the target and rebuilds
 * the effect, and ChangeType and TryChangeLockOnType swap the style. LockOff hides the root but
 * keeps the stored target, so IsLockTarget still matches it afterward.
 */
using UnityEngine;
using UnityEngine.UI;


using DG.Tweening;

public class LockOnEffect : CacheBehaviour
{
    [SerializeField]
    [Child("Effect", true)]
    private RectTransform mEffect;

    [SerializeField]
    [Child("Effect/Radial", true)]
    private RectTransform mEffectRadial;
    [SerializeField]
    [Child("Effect/Radial", true)]
    private Animator mEffectRadialAnim;

    [SerializeField]
    [Child("Effect/Arrow", true)]
    private RectTransform mEffectArrow;
    [SerializeField]
    [Child("Effect/Arrow", true)]
    private Animator mEffectArrowAnim;

    [SerializeField]
    [Child("Effect/Combination", true)]
    private RectTransform mEffectCombination;
    [SerializeField]
    [Child("Effect/Combination", true)]
    private Animator mEffectCombinationAnim;

    private ActionObjBase mTarget;
    private LockOnType  mLockOnType;

    private bool mIsEnableEffect;


    public static LockOnEffect gi()
    {
        return GameUiPanel.gi().LockOnEffect;
    }

    private void Update()
    {
        if (mIsEnableEffect && mTarget != null)
        {
            UpdatePos();
        }
    }

    private void UpdatePos()
    {
        // The marker sits 6 units above the lock-on point. Viewport coordinates are centered and
        // scaled to a 480 by 270 layout, so a viewport point of (0.75, 0.5) becomes local position
        // (120, 0).
        var world_pos = (mTarget.GetLockOnPosition() + Vector3.up * 6f).VecWithZ(0f);
        var pos_per = Camera.main.WorldToViewportPoint(world_pos);
        var ui_size = new Vector3(480f, 270f, 1);

        mEffect.transform.localPosition = Vector3.Scale(ui_size, pos_per - Vector3.one * 0.5f);
    }

    public void LockOn(ActionObjBase target)
    {
        mTarget = target;
        mIsEnableEffect = true;
        ApplyEffect();
    }

    public void LockOff()
    {
        mEffect.gameObject.SetActive(false);
        mIsEnableEffect = false;
    }

    public bool IsLockTarget(ActionObjBase checkTarget)
    {
        return (mTarget != null && mTarget == checkTarget);
    }

    public void ChangeType(LockOnType newLockOnType)
    {
        mLockOnType = newLockOnType;
        ApplyEffect();
    }

    /// <summary>
    /// Every child is hidden first so that only the chosen style's child ends up active; a type not
    /// matched below leaves just the root shown.
    /// </summary>
    private void ApplyEffect()
    {
        mEffect.gameObject.SetActive(true);
        mEffectRadial.gameObject.SetActive(false);
        mEffectArrow.gameObject.SetActive(false);
        mEffectCombination.gameObject.SetActive(false);

        if(mLockOnType == LockOnType.Radial)
        {
            mEffectRadial.gameObject.SetActive(true);
            mEffectRadialAnim.Play("Focus");
        }
        else if(mLockOnType == LockOnType.ArrowUp)
        {
            mEffectArrow.localRotation = Quaternion.identity;
            mEffectArrow.gameObject.SetActive(true);
            mEffectArrowAnim.Play("Focus");
        }
        else if (mLockOnType == LockOnType.ArrowDown)
        {
            // Both arrow types share one object, and down is the same arrow rotated 180 degrees
            // about z.
            mEffectArrow.localRotation = Quaternion.Euler(0f, 0f, 180f);
            mEffectArrow.gameObject.SetActive(true);
            mEffectArrowAnim.Play("Focus");
        }
        else if(mLockOnType == LockOnType.Combination)
        {
            mEffectCombination.gameObject.SetActive(true);
            mEffectCombinationAnim.Play("Focus");
        }

        UpdatePos();
    }

    /// <summary>
    /// ChangeType always re-runs ApplyEffect and restarts the Focus animation; this method skips
    /// the rebuild when the type is unchanged.
    /// </summary>
    public void TryChangeLockOnType(LockOnType lock_on_type)
    {
        if (mLockOnType != lock_on_type)
        {
            mLockOnType = lock_on_type;
            ApplyEffect();
        }
    }
}
