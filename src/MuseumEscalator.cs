/*
 * Escalator that is both a touchable exit to another area and a gate. Touching it while open, or
 * with the debug clear input, travels to mLinkToCache. While closed, it travels to
 * mLinkToCacheFake instead, a DepthHole whose link is set back to this escalator first. Opening
 * fades the Moya sprite to clear over three seconds, then hides it, shows the emission sprite and
 * starts the step animation. Only the silent close is supported.
 */
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

public class MuseumEscalator : TouchObjBase, IAreaInObj, IAreaOutObj, IGate
{
    [Restrict(typeof(IAreaInObj))] public CacheBehaviour mLinkToCache;
    [Restrict(typeof(IAreaInObj))] public CacheBehaviour mLinkToCacheFake;
    [SerializeField][Child("Moya", true)] SpriteRenderer mMoya;
    [SerializeField][Child("Escalator_upper_right", true)] SpriteRenderer mArmRight;
    [SerializeField][Child("Escalator_upper_e", true)] SpriteRenderer mEmission;
    [SerializeField][Child("Escalator_steps", true)] SpriteRenderer mSteps;
    [SerializeField][Child("Escalator_steps", true)] Animator mStepsAnim;

    /// <summary>
    /// Starts open, so the steps move until something closes it.
    /// </summary>
    bool mIsOpen = true;

    public override bool CanTouchWhenHold()
    {
        return true;
    }

    public override bool CanActionByUp()
    {
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
        needLamp = false;
        AppendLockOnSprites(mArmRight, mSteps);
    }

    //見えてるオブジェクトに触れる
    protected override LockOnType GetLockOnType()
    {
        return LockOnType.ArrowUp;
    }

    public override void DoTouchAction()
    {
        PlaySeTouch();
        IAreaInObj destination;
        if (IsOpen() || Util.IsInputDebugClear())
        {
            destination = mLinkToCache as IAreaInObj;
        }
        else
        {
            // mLinkToCacheFake must be a DepthHole, because the next line casts it to one to set
            // its link.
            destination = mLinkToCacheFake as IAreaInObj;
            (mLinkToCacheFake as DepthHole).mLinkToCache = this;
        }
        // The destination is chosen by the open state at touch time.
        SingletonMonoBehaviour<GameScene>.Instance.ChangeStageArea(destination, AreaChangeAnim.Turn, true);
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

    public IAreaInObj GetDestination()
    {
        return mLinkToCache as IAreaInObj;
    }

    public void OnAreaInCompolete()
    { }

    public override string ToString()
    {
        StageArea area = StageArea.TryFindInParent(this);
        if (area != null)
        {
            return area.gameObject.name + "/" + base.ToString();
        }
        return base.ToString();
    }

    public bool IsOpen()
    {
        return mIsOpen;
    }

    public async UniTask Open()
    {
        AudioManager.gi().Play2dSe(SeList.Se_1_42_4, 1.0f, 1.0f);
        // Open is complete only after the three-second fade ends.
        await mMoya.DOColor(Color.clear, 3.0f).ToAwaiter();
        OpenNoReaction();
    }

    public UniTask Close()
    {
        throw new System.NotSupportedException();
    }

    public void OpenNoReaction()
    {
        mMoya.gameObject.SetActive(false);
        mEmission.gameObject.SetActive(true);
        // The step state is played only while the steps are active; OnEnable applies the matching
        // state when this object is enabled again.
        if (mStepsAnim.gameObject.activeInHierarchy)
        {
            mStepsAnim.Play("Move");
        }
        mIsOpen = true;
    }

    public void CloseNoReaction()
    {
        mMoya.gameObject.SetActive(true);
        mEmission.gameObject.SetActive(false);
        if (mStepsAnim.gameObject.activeInHierarchy)
        {
            mStepsAnim.Play("Idle");
        }
        mIsOpen = false;
    }

    /// <summary>
    /// Keeps the step animation in line with mIsOpen each time this object is enabled.
    /// </summary>
    void OnEnable()
    {
        this.mStepsAnim.Play(mIsOpen ? "Move" : "Idle");
    }
}
