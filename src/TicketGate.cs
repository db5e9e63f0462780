/*
 * Ticket barrier that opens the station gate controller and then serves as an exit to mLinkTo.
 * While mOpenGate is not activated, touching it with mIcCard held succeeds only if mTicketMachine
 * is charged. On success, the card is taken from the player and hidden, the controller activates,
 * the progress is cleared and this object is collected. Otherwise an error sound and a hint
 * message play. After activation, touching it changes stage area. The lock-on type and tip text
 * follow the same states: combination, enter or plain touch.
 */
using UniRx.Async;
using UnityEngine;

public class TicketGate : TouchCollectObjBase, IAreaInObj, IAreaOutObj, IGate
{
    [SerializeField][Child("Cover", true)] SpriteRenderer mCoverOpen;

    public CacheBehaviour mLinkToCache;
    /// <summary>
    /// Resolved once in Awake from mLinkToCache.
    /// </summary>
    IAreaInObj mLinkTo;

    public HoldableObject mIcCard;
    public TicketMachine mTicketMachine;
    public GateController mOpenGate;
    bool mIsOpen;

    public override bool CanActionByUp()
    {
        // Entry by pressing up is allowed only after the gate controller is activated.
        return mOpenGate.IsActivated();
    }

    protected override void Awake()
    {
        base.Awake();
        needLamp = false;
        mLinkTo = mLinkToCache as IAreaInObj;
        AppendLockOnSprite(mCoverOpen);
    }

    //このオブジェクト自体の接触可否
    public override bool CanTouchWhenHold()
    {
        return Player.Instance.IsHoldObj(mIcCard) || mOpenGate.IsActivated(); //持っている時 || 特殊な事情で開閉後
    }

    //見えてるオブジェクトに触れる
    protected override LockOnType GetLockOnType()
    {
        if (IsCanCombination())
        {
            return LockOnType.Combination;
        }
        else if (mOpenGate.IsActivated())
        {
            return LockOnType.ArrowUp;
        }
        return base.GetLockOnType();
    }

    //開く事しか出来ない状態か
    public bool IsCanCombination()
    {
        // All three conditions must hold: controller not yet activated, card held and machine
        // charged.
        return (!mOpenGate.IsActivated() && Player.Instance.IsHoldObj(mIcCard) && mTicketMachine.IsCharged());
    }

    //ロックオン中の表示テキスト
    public override eActionTips GetLockOnActionTips()
    {
        if (IsCanCombination())
        {
            return eActionTips.TouchGate;
        }
        else if (mOpenGate.IsActivated())
        {
            return eActionTips.Enter;
        }
        return eActionTips.Touch;
    }

    public override void DoTouchAction()
    {
        // The debug clear input skips the card check, and it also opens the gate when the machine
        // is uncharged.
        bool isDebug = Util.IsInputDebugClear();
        if (!mOpenGate.IsActivated()) //閉じている場合
        {
            if (Player.Instance.IsHoldObj(mIcCard) || isDebug) //ICカードを持っている時
            {
                if (mTicketMachine.IsCharged())
                {
                    AudioManager.gi().Play2dSe("ticketGate_success", 1.0f, 1.0f);
                    HoldableObject chargedCard = Player.Instance.StealHoldObj();//削る間に参照消失防止
                    mOpenGate.Activate();
                    SingletonMonoBehaviour<GameScene>.Instance.ClearProgressEnum(StageProgress.Station_OpenTicketGate);
                    CollectThis();
                    // The card object is deactivated after the player no longer holds it, rather
                    // than destroyed.
                    chargedCard.gameObject.SetActive(false);
                    Player.Instance.PlayAnimAction();
                }
                else//チャージされていない場合
                {
                    if (isDebug)
                    {
                        AudioManager.gi().Play2dSe("ticketGate_success", 1.0f, 1.0f);
                        mOpenGate.Activate();
                        SingletonMonoBehaviour<GameScene>.Instance.ClearProgressEnum(StageProgress.Station_OpenTicketGate);
                        return;
                    }
                    AudioManager.gi().Play2dSe("ticketGate_error", 1.0f, 1.0f);
                    // Without a charge, the hint asks for one; without the card, the hint below
                    // asks the player to touch.
                    CollectAndReactionAndMessage("TicketGate_DoCharge");
                }
            }
            else //持ってない場合
            {
                AudioManager.gi().Play2dSe("ticketGate_error", 1.0f, 1.0f);
                CollectAndReactionAndMessage("TicketGate_DoTouch");
            }
        }
        else//開いているなら
        {
            // Always true in this branch, because the outer test already found the controller
            // activated.
            if (mOpenGate.IsActivated())
            {
                CollectAndReactionNoMessage();
                SingletonMonoBehaviour<GameScene>.Instance.ChangeStageArea(mLinkTo, AreaChangeAnim.Turn, true);
            }
        }
    }

    public AreaInInfo GetAreaInInfo()
    {
        AreaInInfo info = new AreaInInfo();
        info.mPosition = LitTrans.Position(transform);
        info.mStageArea = StageArea.FindInParent(this);
        info.mStageLayer = StageLayer.GetByLayer(gameObject.layer);
        info.mIsRight = true;
        return info;
    }

    public void OnAreaInCompolete()
    { }

    //ゲートが開いているか
    public bool IsOpen()
    {
        return mIsOpen;
    }

    public UniTask Open()
    {
        OpenNoReaction();
        // Opening and closing are immediate, so completed tasks are returned.
        return new UniTask();
    }

    public UniTask Close()
    {
        CloseNoReaction();
        return new UniTask();
    }

    public void OpenNoReaction()
    {
        mCoverOpen.gameObject.SetActive(false);
        // Opening also hides the card object, whether or not the player still holds it.
        mIcCard.gameObject.SetActive(false);
    }

    public void CloseNoReaction()
    {
        mCoverOpen.gameObject.SetActive(true);
    }

    public IAreaInObj GetDestination()
    {
        return mLinkTo;
    }
}
