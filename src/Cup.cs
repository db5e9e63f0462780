/*
 * Drinkable cup tracking three independent flags, water, heat and tea bag, each shown by its own
 * child object. FullWater and Heat set their flags, and a held TeaPack is moved in through
 * TryPutInTeaPack, which also drives the combination lock-on and PutIn tip. Once water is in, the
 * hold action runs Drink, which is refused until mTargetGhost is cleared and otherwise speaks one
 * of four monologues and empties the cup.
 */
using UnityEngine;
using UniRx.Async;

public class Cup : HoldableObject
{
    [SerializeField, Child("Steam")]
    private Transform mSteam = default;
    [SerializeField, Child("Drops")]
    private SpriteRenderer mDrops = default;
    [SerializeField, Child("TeaPack")]
    private SpriteRenderer mTeaPack = default;

    private bool mIsWaterFull = false;
    private bool mIsHot = false;
    private bool mIsPutInTeaPack = false;

    public GhostBase mTargetGhost = default;

    /// <summary>
    /// The hold action is offered only while water is in, so Drink is reached through it only with
    /// a full cup.
    /// </summary>
    public override bool CanHoldAction => IsWaterFull();

    public override void DoHoldAction()
    {
        Drink().Forget();
    }

    protected override LockOnType GetLockOnType()
    {
        if (IsCanPutTeaPack())
        {
            return LockOnType.Combination;
        }

        return base.GetLockOnType();
    }

    private bool IsCanPutTeaPack()
    {
        // A cup that already holds a tea bag refuses another, and the check needs the player to be
        // holding a TeaPack.
        return (!mIsPutInTeaPack && Player.Instance.IsHoldObj<TeaPack>());
    }

    public override eActionTips GetLockOnActionTips()
    {
        if (IsCanPutTeaPack())
        {
            return eActionTips.PutIn;
        }

        return base.GetLockOnActionTips();
    }

    protected override void Awake()
    {
        base.Awake();
        mSteam.gameObject.SetActive(false);
        mDrops.gameObject.SetActive(false);
        mTeaPack.gameObject.SetActive(false);
    }
    
    public bool TryPutInTeaPack()
    {
        if (!mIsPutInTeaPack && Player.Instance.IsHoldObj<TeaPack>())
        {	
            // The TeaPack is taken from the player's hands and hidden rather than destroyed; the
            // cup shows its own tea bag child instead.
            Player.Instance.StealHoldObj().gameObject.SetActive(false);
            PutInTeaPack();
            Player.Instance.PlayAnimAction();
            AudioManager.gi().Play2dSe(SeList.SE_MAGU, 1, 1);
            return true;
        }
        return false;
    }

    public bool IsHot()
    {
        return mIsHot;
    }

    public bool IsWaterFull()
    {
        return mIsWaterFull;
    }

    public bool IsTeaPackIn()
    {
        return mIsPutInTeaPack;
    }

    public void PutInTeaPack()
    {
        mIsPutInTeaPack = true;
        mTeaPack.gameObject.SetActive(true);
    }

    public void Heat()
    {
        mIsHot = true;
        mSteam.gameObject.SetActive(true);
    }

    public void FullWater()
    {
        mIsWaterFull = true;
        mDrops.gameObject.SetActive(true);
    }

    public async UniTask Drink()
    {
        // Before the ghost is cleared the drink is refused: a sound and a monologue play and no
        // state changes.
        if (!mTargetGhost.IsCleared())
        {
            AudioManager.gi().Play2dSe(SeList.SE_MAGU, 1, 1);
            GameScene.Instance.Monologue.PlayTextByKey("Monologue/House", "DrinkCup_DontDrink");
            return;
        }

        ActionGuideCtrl.gi().HideGuide();
        var anim = Player.Instance.StartBindWithOnetimeAnim(PlayerAction.action);
        AudioManager.gi().Play2dSe(SeList.SE_DRINK, 1, 1);
        await anim;
        // The four branches cover every combination of heat and tea bag; for example, hot water
        // without a tea bag gives the HotWater line.
        if (mIsHot && mIsPutInTeaPack)
        {
            GameScene.Instance.Monologue.PlayTextByKey("Monologue/House", "DrinkCup_HotTea");
        }
        else if (!mIsHot && mIsPutInTeaPack)
        {
            GameScene.Instance.Monologue.PlayTextByKey("Monologue/House", "DrinkCup_ColdTea");
        }
        else if (mIsHot && !mIsPutInTeaPack)
        {
            GameScene.Instance.Monologue.PlayTextByKey("Monologue/House", "DrinkCup_HotWater");
        }
        else if (!mIsHot && !mIsPutInTeaPack)
        {
            GameScene.Instance.Monologue.PlayTextByKey("Monologue/House", "DrinkCup_ColdWater");
        }

        // Drinking empties the cup entirely, so it must be refilled, reheated and given a new tea
        // bag before the next drink.
        mIsHot = false;
        mIsWaterFull = false;
        mIsPutInTeaPack = false;

        KuuGo.Deactivate(mDrops, mSteam, mTeaPack);
        Player.Instance.EndBind();
    }


    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        ActionGuideCtrl.gi().HideGuide();
    }

    protected override void Update()
    {
        base.Update();

        if (GameScene.Instance.IsPlayable())
        {
            if (IsHolded())
            {
                // The Drink guide appears only once the ghost is cleared and water is in.
                if(mTargetGhost.IsCleared() && CanHoldAction)
                {
                    ActionGuideCtrl.gi().ShowGuide(Player.Instance, eActionTips.Drink);
                }
            }
        }
    }
}
