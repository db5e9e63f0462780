/*
 * Credit sprite for a collectable. Start tints it black when the stats data has not recorded
 * finding it. It then fades out once over five seconds when its y in roll_parent's space reaches
 * -70; DOFade changes only alpha, so a black sprite stays black.
 */
using KuU.Scripts.Level;
using DG.Tweening;
using Kuu;
using UnityEngine;
using UniRx.Async;

public class CreditObject : CacheBehaviour
{
    [SerializeField,Me] private SpriteRenderer mSprite;

    public CollectObjInfo mObjInfo;
    private bool mIsAlreadyFade;

    private void Start()
    {
        if (!StatsSaveData.gi().IsFindCollectObj(mObjInfo.Id))
        {
            mSprite.color = Color.black;
        }
    }

    public void TryStartSleepFade(Transform roll_parent)
    {
        if(!mIsAlreadyFade
            && roll_parent.InverseTransformPoint(transform.position).y >= -70f)
        {
            StartSleepFade().Forget();
        }
    }

    private async UniTask StartSleepFade()
    {
        mIsAlreadyFade = true;
        await mSprite.DOFade(0f, 5f).ToAwaiter();
    }
}
