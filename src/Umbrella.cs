/*
 * Holdable umbrella that the hold action opens and closes, moving it between the player's middle
 * and head. IsTouchBaggage reports the baggage touching the check area while lit and the umbrella
 * open. CanCatchByThis accepts only that baggage, and only once; CatchObj then runs a demo that
 * drops the baggage, takes the umbrella from the player, hands over the baggage and leaves the
 * umbrella on the ground. A use guide shows while the umbrella is held closed, until it has been
 * opened three times.
 */
using UnityEngine;
using UniRx.Async;

public class Umbrella : HoldableObject, IUseStartDemo
{
    public HoldableObject mBaggage;
    public Sprite mUmbrellaGround;
    public Sprite mUmbrellaStand;
    public Animator mUmbrellaHolder;

    [SerializeField, Child("CheckArea", true)] private Collider2D mCheckArea;

    private bool mIsUsing;
    private bool mIsAlreadyCatchGabbage;
    private int mUsedCount;
    private const int cHideGuideUsedCount = 3;

    public override bool CanHoldAction => true;

    public bool IsTouchBaggage()
    {
        if (!mIsUsing)
        {
            return false;
        }

        // Only the first 32 contacts are checked, and the baggage counts only if its BoxCollider2D
        // is in lamp light.
        var contacts = new Collider2D[32];
        var count = mCheckArea.GetContacts(contacts);
        if (count > 0)
        {
            for (var i = 0; i < count; i++)
            {
                if (contacts[i].transform != mBaggage.transform)
                {
                    continue;
                }

                if (LampUtil.CalcIsInLamp(mBaggage.GetComponent<BoxCollider2D>()))
                {
                    return true;
                }
            }
        }

        return false;
    }

    public HoldableObject GetBaggage()
    {
        return mBaggage;
    }

    public override void DoHoldAction()
    {
        AudioManager.gi().Play2dSe("touch");
        if (mIsUsing)
        {
            // Umbrella仕舞い
            Player.Instance.HoldToMiddle();
        }
        else
        {
            // Umbrella差し
            mUsedCount++;
            Player.Instance.HoldToHead();
            ActionGuideCtrl.gi().HideGuide();
        }

        mIsUsing = !mIsUsing;
    }

    public Object GetContext()
    {
        return this;
    }

    private async UniTask StartCatch()
    {
        // This animator, on the baggage's parent, plays the fall.
        var baggage_holder = KuuComp.Get<Animator>(this, mBaggage.transform.parent);

        await GameScene.Instance.StartDemo(this);

        // プレイヤー化け化け
        var player = Player.Instance;
        var pl_action = player.StartBindWithOnetimeAnim(PlayerAction.actionHead);

        // 化けた瞬間に落ちるとカッコ悪いので0.35秒待ち
        await KuuTime.Wait(0.35f);

        // 荷物を落とす
        mBaggage.DisableShadowAndPers();
        baggage_holder.Play("BaggageFall");
        await UniTask.Yield(PlayerLoopTiming.Update);
        await KuuAnim.WaitAnim(baggage_holder, "BaggageFall");
        // The umbrella hides while a separate holder, placed at its x and scale, plays the
        // umbrella fall.
        gameObject.SetActive(false);

        // 傘落とす
        KuuTrans.x(mUmbrellaHolder.transform, transform.position.x);
        mUmbrellaHolder.transform.localScale = this.transform.lossyScale;
        mUmbrellaHolder.gameObject.SetActive(true);
        mUmbrellaHolder.Play("UmbrellaFall");

        // バゲージをプレイヤーに持たせる
        var pos = transform.position;
        // The umbrella is dropped at y 0 in the stage's default layer through its own OnUnHold,
        // which also resets it to closed.
        pos.y = 0;
        var parent_stage = GameScene.Instance.CurrentStageArea;
        var target_layer = parent_stage.GetDefaultLayer();
        OnUnHold(parent_stage.GetLayerTrans(target_layer), pos, target_layer.Layer, true);
        KuuTrans.localY(transform, 0);

        // プレイヤーアニメ終了待ち
        await pl_action;
        player.UnHoldObj(this);
        player.HoldObj(mBaggage);
        player.StartIdle();

        // 傘に見えるアニメ再生
        baggage_holder.gameObject.SetActive(false);
        await KuuAnim.WaitAnim(mUmbrellaHolder, "UmbrellaFall");
        gameObject.SetActive(true);
        mUmbrellaHolder.gameObject.SetActive(false);
        mRenderer.sprite = mUmbrellaGround;
        // From here on, CanCatchByThis refuses any further catch.
        mIsAlreadyCatchGabbage = true;

        await KuuTime.Wait(1.0f);

        await GameScene.Instance.EndDemo(this);
    }

    public void CatchObj(ActionObjBase obj)
    {
        StartCatch().Forget();
    }

    public bool CanCatchByThis(ActionObjBase obj)
    {
        if (obj != mBaggage)
        {
            return false;
        }

        if (mIsAlreadyCatchGabbage)
        {
            return false;
        }

        return true;
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        // Any drop closes the umbrella and shows the ground sprite.
        mIsUsing = false;
        mRenderer.sprite = mUmbrellaGround;
        ActionGuideCtrl.gi().HideGuide();
    }

    public override void OnHold(Transform parent)
    {
        base.OnHold(parent);
        mRenderer.sprite = mUmbrellaStand;
    }

    protected override void Update()
    {
        base.Update();
        if (!GameScene.Instance.IsPlayable())
        {
            return;
        }

        // ShowGuide is called on every playable frame while the condition holds.
        if ( IsHolded()
         &&  !mIsUsing
         &&  mUsedCount< cHideGuideUsedCount)
        {
            ActionGuideCtrl.gi().ShowGuide(Player.Instance, eActionTips.Use);
        }
    }
}
