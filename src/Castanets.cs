/*
 * Holdable instrument whose hold action plays a sound, calls CallAnswer on every Parabola collider
 * at its position, then binds the player through a one-shot animation before returning to idle. A
 * use counter drives the Use guide: Update shows it while the object is held until three uses, and
 * from then on it is hidden.
 */
using UnityEngine;
using UniRx.Async;

public class Castanets : HoldableObject
{
    [SerializeField, Me]
    private Animator mAnim = default;
    /// <summary>
    /// Counts uses over the object's lifetime and is never reset here, so once it reaches
    /// cHideGuideUsedCount the guide stays off even after dropping and picking up again.
    /// </summary>
    private int mUsedCount = 0;
    const int cHideGuideUsedCount = 3;

    public override bool CanHoldAction
    {
        get
        {
            return true;
        }
    }

    public override void DoHoldAction()
    {
        DoHoldActionImpl().Forget();
    }

    private async UniTask DoHoldActionImpl()
    {
        AudioManager.gi().Play3dSe(SeList.SE_CASTANETS, transform.position);
        ++mUsedCount;
        if (mUsedCount >= cHideGuideUsedCount)
        {
            ActionGuideCtrl.gi().HideGuide();
        }
        Collider2D[] colliderList = Physics2D.OverlapPointAll(transform.position);
        foreach (var collider in colliderList)
        {
            Parabola parabola = collider.GetComponent<Parabola>();
            if (parabola)
            {
                parabola.CallAnswer();
            }
        }
        mAnim.Play("Closed");
        await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.hititem);
        Player.Instance.StartIdle();
    }

    protected override void Update()
    {
        base.Update();

        if (GameScene.Instance.IsPlayable())
        {
            if (IsHolded())
            {
                if(mUsedCount < cHideGuideUsedCount)
                {
                    ActionGuideCtrl.gi().ShowGuide(Player.Instance, eActionTips.Use);
                }
            }
        }
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        ActionGuideCtrl.gi().HideGuide();
    }
}
