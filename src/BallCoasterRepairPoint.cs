/*
 * Shows a crashed or repaired sprite and tracks which one is shown. InitRepaired and Repair do the
 * same thing, and IsCrashed is simply the inverse of the repaired flag.
 */
using UnityEngine;
using UniRx.Async;

public class BallCoasterRepairPoint : CacheBehaviour
{
    [SerializeField, Me(true)] private SpriteRenderer mRenderer;
    [SerializeField] private Sprite mCrashedSprite;
    [SerializeField] private Sprite mRepairedSprite;

    private bool mIsRepaired;

    public void InitRepaired()
    {
        mRenderer.sprite = mRepairedSprite;
        mIsRepaired = true;
    }

    public void InitCrashed()
    {
        mRenderer.sprite = mCrashedSprite;
        mIsRepaired = false;
    }

    public void Repair()
    {
        mRenderer.sprite = mRepairedSprite;
        mIsRepaired = true;
    }

    public bool IsCrashed()
    {
        return !mIsRepaired;
    }
}
