/*
 * Gate that plays an Appear animation to reveal a fennec placement area, then opens its lamp; the
 * NoReaction variants jump straight to the end pose. The animator is disabled after each change so
 * the chosen pose stays frozen.
 */
using UnityEngine;
using UniRx.Async;

/// <summary>
/// ベルクマン則ゲート
/// </summary>
public class BergmannRule : GateBase
{
    [SerializeField, Me(true)] private Animator mAnim;

    [SerializeField, Child("BergmannFennec_Base/Sprite/PlaceArea", true)]
    private PlaceArea mFennecPutArea;
    public Lamp mLamp;

    private bool mIsOpen;

    public override async UniTask Close()
    {
        CloseNoReaction();
        await KuuTime.Wait(1.0f);
    }

    public override void CloseNoReaction()
    {
        // Evaluating Appear at time 0 makes the clip's first frame the closed look.
        mAnim.Play("Appear");
        mAnim.Update(0);
        mAnim.enabled = false;
        mFennecPutArea.gameObject.SetActive(false);
        mLamp.CloseNoReaction();
        mIsOpen = false;
    }

    public override bool IsOpen()
    {
        return mIsOpen;
    }

    public override async UniTask Open()
    {
        AudioManager.gi().Play3dSe(SeList.se000, transform.position);
        mAnim.Play("Appear");
        mAnim.enabled = true;
        // One frame's yield lets the animator enter the state before WaitAnim checks it.
        await UniTask.Yield(PlayerLoopTiming.Update);
        await KuuAnim.WaitAnim(mAnim, "Appear");
        mAnim.enabled = false;
        mFennecPutArea.gameObject.SetActive(true);
        await KuuTime.Wait(1.0f);

        await mLamp.Open();
        // The gate is marked open only after the lamp finishes, so IsOpen stays false during the
        // whole sequence.
        mIsOpen = true;
    }

    /// <summary>
    /// Updating by the clip length jumps to the last frame; the lamp opens at once with it.
    /// </summary>
    public override void OpenNoReaction()
    {
        mAnim.Play("Appear");
        var clip = KuuAnim.FindClip(mAnim, "Appear");
        mAnim.Update(clip.length);
        mAnim.enabled = false;
        mFennecPutArea.gameObject.SetActive(true);
        mLamp.OpenNoReaction();
        mIsOpen = true;
    }
}
