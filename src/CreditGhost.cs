/*
 * Fades a credit sprite to transparent over five seconds, once its position in roll_parent's local
 * space rises to y of -70 or higher. The flag is set first, so the fade starts only once.
 */
using KuU.Scripts.Level;
using DG.Tweening;
using Kuu;
using UnityEngine;
using UniRx.Async;

public class CreditGhost : CacheBehaviour
{
    [SerializeField,Me] private SpriteRenderer mSprite;

    public CollectGhostInfo mGhostInfo;
    private bool mIsAlreadyFade;

    public void TryStartSleepFade(Transform roll_parent)
    {
        if (!mIsAlreadyFade
            && roll_parent.InverseTransformPoint(transform.position).y >= -70f)
        {
            StartSleepFade().Forget();
        }
    }

    async UniTask StartSleepFade()
    {
        mIsAlreadyFade = true;
        await mSprite.DOFade(0f, 5f).ToAwaiter();
    }
}
