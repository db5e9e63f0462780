/*
 * Drives a ghost that follows a guide target set from outside through GuideTo. It walks to the
 * target and changes stage area when the target lies in another area. Update steps the Sm keeper,
 * which runs one Exe state at a time: idle, walk, area change, clear-ready, demo or cleared. The
 * first accepted guide must be mFirstGuideTarget and starts a balloon demo, and later calls
 * replace the target freely. Arriving in the area that holds mGhostMeetingWait places the ghost at
 * mClearAnchor, and a nearby player then clears it together with the waiting ghost's
 * ClearWithOther.
 */
using UnityEngine;
using KuuLibrary;
using KuuStandard;
using UniRx.Async;
using Constant;

public class GhostMeetingMove : GhostBase, IUseSm, ICharacterActor
{
    [SerializeField] [Me] SmKeeperObj mSm;
    public Transform mClearAnchor;
    public Ghost mGhostMeetingWait;

    public TextAsset[] mSelfTalkDefalts;
    public TextAsset[] mWalkingSelfTalks;

    public SceneDemo mFirstGuideDemo;
    public Transform mFirstGuideTarget;
    public Vector3 mAreaInOffset;
    
    int mSelfTalkDefaultIdx;
    int mWalkingSelfTalkIdx;

    bool mIsFirstGuideDone;
    Transform mGuideTo;

    /// <summary>
    /// Holds the instance that last ran Init. gi() returns null until some Init has run.
    /// </summary>
    static GhostMeetingMove instance;
    public static GhostMeetingMove gi() { return instance; }

    public override void Init()
    {
        base.Init();

        instance = this;

        // A cleared ghost is not shown, and its state only runs CtrlAlpha.
        if (mIsCleared)
        {
            Sm.Set(this, ExeCleared);
        }
        else
        {
            Show();
            Sm.Set(this, ExeIdle);
        }
    }

    void ExeIdle()
    {
        if (!IsExistAndNotCleared())
        {
            return;
        }

        CtrlIdle();

        if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            CtrlSelfTalk();
        }

        // Idle is left when a target exists and either its x is not reached yet or it sits in
        // another area.
        if (mGuideTo != null)
        {
            if (!IsReachToAnchorX(mGuideTo) || IsAnchorAreaChange(mGuideTo))
            {
                Sm.Set(this, ExeWalk);
            }
        }
    }

    void ExeWalk()
    {
        if (Sm.IsFirstStep(this))
        {
            StopSelfTalkForce();
        }

        // ResetGuideTo can drop the target in the middle of a walk, and walking then falls back to
        // idle.
        if (mGuideTo == null)
        {
            Sm.Set(this, ExeIdle);
            return;
        }

        if (!IsExistAndNotCleared()) { return; }

        CtrlWalkToPos(mGuideTo);
        CtrlSelfTalk();

        // On reaching the target's x, a target in another area starts the async area change as the
        // Sm task. Otherwise the target is dropped and the ghost idles.
        if (IsReachToAnchorX(mGuideTo))
        {
            if (IsAnchorAreaChange(mGuideTo))
            {
                Sm.SetTask(this, ExeAreaChange());
                return;
            }
            else
            {
                mGuideTo = null;
                Sm.Set(this, ExeIdle);
                return;
            }
        }
    }

    /// <summary>
    /// Runs the same area change that walking uses, toward the current mGuideTo, but lets a demo
    /// await its end.
    /// </summary>
    public async UniTask ChangeAreaInDemo()
    {
        var ut = ExeAreaChange();
        Sm.SetTask(this, ut);
        await ut;
    }

    async UniTask ExeAreaChange()
    {
        var in_info = await TaskAreaChange(mGuideTo, mAreaInOffset);

        var is_next_clear_ready = false;
        // The ghost snaps to mClearAnchor and waits to be cleared only when the new area is the
        // one holding mGhostMeetingWait. Any other area returns it to idle.
        var holder_area = StageArea.FindInParent(mGhostMeetingWait);
        if (holder_area == in_info.mStageArea)
        {
            transform.position = SingletonMonoBehaviour<GameScene>.Instance.GetAreaCharaPosition(holder_area, mClearAnchor.position);
            ((ICharacterActor)this).LookDir(true);

            is_next_clear_ready = true;
        }

        mGuideTo = null;

        if (is_next_clear_ready)
        {
            Sm.Set(this, ExeClearReady);
        }
        else
        {
            Sm.Set(this, ExeIdle);
        }
    }

    void ExeClearReady()
    {
        CtrlNoiseAlpha();
        CtrlAlpha();

        // Clear runs detached through Forget. The state becomes ExeCleared only after base.Clear
        // finishes.
        if (IsCanAction() && GhostUtil.CalcIsPlayerNear(this))
        {
            Clear().Forget();
        }
    }

    void ExeCleared()
    {
        CtrlAlpha();
    }

    void ExeDemo()
    {
        CtrlNoiseAlpha();
        CtrlAlpha();
        CtrlVisibleWithLamp();
    }

    // Public

    public bool GuideTo(Transform trans)
    {
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }

        // Guides are refused in these states, and in this class ExeDemo is left only through
        // ChangeAreaInDemo.
        if (Sm.IsStateAny(this, ExeClearReady, ExeCleared, ExeDemo))
        {
            return false;
        }

        // Before the first guide, only mFirstGuideTarget is accepted. It is stored, starts the
        // balloon demo without waiting for it, and marks the first guide done.
        if (!mIsFirstGuideDone)
        {
            if (trans == mFirstGuideTarget)
            {
                mGuideTo = trans;

                mFirstGuideDemo.StartDemo(NovelViewType.Balloon).Forget();

                Sm.Set(this, ExeDemo);

                mIsFirstGuideDone = true;

                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // A later guide overwrites any current target, and ExeIdle then starts walking on its
            // next step.
            mGuideTo = trans;

            return true;
        }
    }

    public void ResetGuideTo()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        mGuideTo = null;
    }

    public bool IsGuideToTarget(Transform guide)
    {
        return mGuideTo == guide;
    }

    // システム

    protected void Update()
    {
        Sm.Update(this);
    }

    public SmKeeper GetSmKeeper() { return mSm.Get; }

    // オーバーライド

    public override async UniTask Clear()
    {
        await base.Clear();

        Sm.Set(this, ExeCleared);

        // Afterwards, advances the waiting ghost by its own mClearedGhostProgress value.
        mGhostMeetingWait.TryProgressThisGhost(mGhostMeetingWait.mClearedGhostProgress);
    }

    protected override async UniTask StartClearAction()
    {
        // The base clear action and the waiting ghost's ClearWithOther run together, and the clear
        // waits for both of them.
        await UniTask.WhenAll(
            base.StartClearAction(),
            mGhostMeetingWait.ClearWithOther()
        );
    }

    protected override void TryStartSelfTalk()
    {
        // 歩いてる
        if (Sm.IsState(this, ExeWalk))
        {
            // The index advances only if the talk started and wraps with Mod, so with 3 lines it
            // runs 0, 1, 2, 0.
            if (StartTalk(mWalkingSelfTalks[mWalkingSelfTalkIdx]))
            {
                mWalkingSelfTalkIdx = KuuMath.Mod(mWalkingSelfTalkIdx + 1, mWalkingSelfTalks.Length);
            }
        }
        else
        {
            // Default lines need a pause since the last talk, a nearby player and a non-empty
            // array.
            if
            (
                IsSoonFromLastTalk() ||
                !GhostUtil.CalcIsPlayerNear(this) ||
                mSelfTalkDefalts == null ||
                0 == mSelfTalkDefalts.Length
            )
            {
                return;
            }

            if (StartTalk(mSelfTalkDefalts[mSelfTalkDefaultIdx]))
            {
                mSelfTalkDefaultIdx = KuuMath.Mod(mSelfTalkDefaultIdx + 1, mSelfTalkDefalts.Length);
            }
        }
    }
}
