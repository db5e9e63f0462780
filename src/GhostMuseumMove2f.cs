/*
 * Moves a museum ghost from its left idle spot through a scripted tour in another area. The tour
 * ends beside the Bergmann gate, where putting mFennec in mFennecPlaceArea clears the ghost.
 * StartMove fades the ghost out, waits for play and brings it in through mRightInLinker. It then
 * walks the four stops in mMoveParams in order, and the second stop opens the Bergmann gate.
 * Update steps the Sm keeper only while the scene is playable, and self talk at the left and
 * Bergmann idles reports progress 0 and 1.
 */
using UnityEngine;
using KuuLibrary;
using KuuStandard;
using UniRx.Async;
using System.Collections.Generic;
using Constant;
using System.Threading;

public class GhostMuseumMove2f : GhostBase, IUseSm
{
    Transform mGuideTo;
    public Transform mAnchorAtMonkey;
    public Transform mAnchorAtPanel;
    public Transform mAnchorAtBergmann;
    [Restrict(typeof(IAreaInObj))] public AreaLinker mRightInLinker;

    [SerializeField] [Me] SmKeeperObj mSm;

    public TextAsset mTalkGoingMonkey;
    public TextAsset mTalkAtMonkey;
    public TextAsset mTalkGoingPanel;
    public TextAsset mTalkAtPanel;
    public TextAsset mTalkGoingToBergmann;
    public TextAsset[] mTalkAtLeft;
    public TextAsset[] mTalkAtBergman;
    int mTalkAtLeftIdx;
    int mTalkAtBergmannIdx;

    [Restrict(typeof(IGate))] public CacheBehaviour mGateBergmann;

    public PlaceArea mFennecPlaceArea;
    public HoldableObject mFennec;

    [SerializeField] [Me] MovePerspective mMovePerspective;

    List<MoveParam> mMoveParams;
    int mMoveParamIdx = 0;

    /// <summary>
    /// One tour stop. Talks may be null, and ExeWalk and ExeIdleAtAnchor skip a null talk.
    /// </summary>
    public class MoveParam
    {
        public Transform mAnchor;
        public TextAsset mTalkWalking;
        public TextAsset mTalkIdle;
        public float mMoveTime;
        public float mWaitTime;
        public bool mIsRightAtWait;
    }


    public override void Init()
    {
        base.Init();

        if (mIsCleared)
        {
            Sm.Set(this, ExeCleared);

            // A cleared ghost puts the fennec back on its place area when it loads.
            mFennecPlaceArea.PutObject(mFennec);
            return;
        }

        // With the monkey-to-human progress done, the ghost starts at Bergmann on the default
        // layer of the area behind mRightInLinker.
        if (SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgressEnum(StageProgress.Museum_ActivateMonkeyToHuman))
        {
            var area_in_info = mRightInLinker.GetAreaInInfo();

            var default_layer = area_in_info.mStageArea.GetDefaultLayer();
            gameObject.layer = default_layer.Layer;
            transform.parent = area_in_info.mStageArea.GetLayerTrans(default_layer);
            transform.position = mAnchorAtBergmann.position;
            mMovePerspective.StartPerseKeepPos();

            Show();
            Sm.Set(this, ExeIdleAtBergmann);
        }
        else
        {
            Show();
            Sm.Set(this, ExeIdleAtLeft);
        }
        mMovePerspective.StopPerse();

        // The list is built after the cleared early return, so a cleared ghost has no tour list.
        mMoveParams = new List<MoveParam>();
        mMoveParams.Add(new MoveParam()
        {
            mAnchor = mAnchorAtMonkey,
            mTalkWalking = mTalkGoingMonkey,
            mTalkIdle = mTalkAtMonkey,
            mMoveTime = 8f,
            mWaitTime = 9f,
            mIsRightAtWait = true,
        });
        mMoveParams.Add(new MoveParam()
        {
            mAnchor = mAnchorAtPanel,
            mTalkWalking = mTalkGoingPanel,
            mTalkIdle = mTalkAtPanel,
            mMoveTime = 6f,
            mWaitTime = 4f,
            mIsRightAtWait = true,
        });
        // Uses the same anchor as the stop before it, so there is nothing to walk, only a 3 second
        // wait at the panel.
        mMoveParams.Add(new MoveParam()
        {
            mAnchor = mAnchorAtPanel,
            mTalkWalking = null,
            mTalkIdle = null,
            mMoveTime = 0f,
            mWaitTime = 3f,
            mIsRightAtWait = true,
        });
        mMoveParams.Add(new MoveParam()
        {
            mAnchor = mAnchorAtBergmann,
            mTalkWalking = mTalkGoingToBergmann,
            mTalkIdle = null,
            mMoveTime = 4f,
            mWaitTime = 0f,
            mIsRightAtWait = false,
        });
    }

    public void StartMove()
    {
        Sm.SetTask(this, ExeAreaChange());
    }

    void ExeIdleAtLeft()
    {
        CtrlIdleCommon();
    }

    void ExeIdleAtBergmann()
    {
        CtrlIdleCommon();

        if (mFennecPlaceArea.IsPutObj(mFennec))
        {
            Clear().Forget();
            Sm.Set(this, ExeCleared);
        }
    }

    void ExeIdleAtAnchor()
    {
        CtrlIdleCommon();

        // Pins x to the current stop's anchor every frame while waiting.
        KuuTrans.x(transform, mMoveParams[mMoveParamIdx].mAnchor.position.x);
        if (Sm.IsFirstStep(this))
        {
            var talk = mMoveParams[mMoveParamIdx].mTalkIdle;
            if (talk != null)
            {
                StartTalk(talk);
            }
            ((ICharacterActor)this).LookDir(mMoveParams[mMoveParamIdx].mIsRightAtWait);

            CtrlAnimWalk(0f);
        }

        // Needs mWaitTime elapsed and no self talk running. Trace: stop 0 (monkey, 9 s) goes to
        // walk, stop 3 (Bergmann, 0 s) moves the index to 4, which equals Count, so the ghost
        // settles in ExeIdleAtBergmann.
        if (Sm.IsGrEqTime(this, mMoveParams[mMoveParamIdx].mWaitTime) && !IsCurrentSelfTalking())
        {
            ++mMoveParamIdx;
            if (mMoveParamIdx >= mMoveParams.Count)
            {
                Sm.Set(this, ExeIdleAtBergmann);
            }
            else
            {
                Sm.Set(this, ExeWalk);
            }
            return;
        }
    }

    void ExeIdleAtPanel()
    {
        CtrlIdleCommon();

        KuuTrans.x(transform, mMoveParams[mMoveParamIdx].mAnchor.position.x);
        if (Sm.IsFirstStep(this))
        {
            var talk = mMoveParams[mMoveParamIdx].mTalkIdle;
            if (talk != null)
            {
                StartTalk(talk);
            }
            ((ICharacterActor)this).LookDir(mMoveParams[mMoveParamIdx].mIsRightAtWait);

            // At the panel stop the Play animation runs instead of CtrlAnimWalk(0f).
            mAnim.Play("Play");
        }

        if (Sm.IsGrEqTime(this, mMoveParams[mMoveParamIdx].mWaitTime) && !IsCurrentSelfTalking())
        {
            // Moves on to the third stop before the gate opens, so the ExeIdleAtAnchor that
            // follows uses its 3 second wait at the panel.
            ++mMoveParamIdx;

            Sm.SetTask(this, OpenBergmannAndStartWait());
            return;
        }
    }

    void ExeWalk()
    {
        if (Sm.IsFirstStep(this))
        {
            var talk = mMoveParams[mMoveParamIdx].mTalkWalking;
            if (talk != null)
            {
                StartTalk(talk);
            }

            mGuideTo = mMoveParams[mMoveParamIdx].mAnchor;
        }

        if (!IsExistAndNotCleared()) { return; }

        CtrlWalkToPosVec(mGuideTo);
        CtrlSelfTalk();

        if (IsReachToAnchorX(mGuideTo) && !IsCurrentSelfTalking())
        {
            // Index 1 is the panel stop, whose own idle state later opens the gate.
            if (mMoveParamIdx == 1)
            {
                Sm.Set(this, ExeIdleAtPanel);
                return;
            }
            else
            {
                Sm.Set(this, ExeIdleAtAnchor);
                return;
            }
        }
    }

    async UniTask OpenBergmannAndStartWait()
    {
        Show();

        mMovePerspective.StartPerseKeepPos();

        var ut = (mGateBergmann as ISwitch).ActivateAsync();
        // Runs CtrlNoiseAlpha each Update while the gate activates. The loop stops after 1000
        // frames even if activation has not finished, and the state moves on either way.
        for (int i = 0; i < 1000; ++i)
        {
            CtrlNoiseAlpha();
            if (ut.IsCompleted)
            {
                break;
            }

            await UniTask.Yield(PlayerLoopTiming.Update);
        }

        mMovePerspective.StopPerse();

        Sm.Set(this, ExeIdleAtAnchor);
    }

    void ExeCleared()
    {
        CtrlAlpha();
    }

    void CtrlIdleCommon()
    {
        if (!IsExistAndNotCleared())
        {
            return;
        }

        if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            CtrlSelfTalk();
        }
    }

    async UniTask ExeAreaChange()
    {
        Disappear();

        // Waits while CtrlAlpha returns true after Disappear, then waits until the scene is
        // playable.
        await UniTask.WaitWhile(() => CtrlAlpha(),
            PlayerLoopTiming.Update, default(CancellationToken));

        await UniTask.WaitUntil(() => SingletonMonoBehaviour<GameScene>.Instance.IsPlayable());

        // Moves the ghost onto the linked area's default layer and to its entry position, then it
        // reappears and walks to the first stop.
        var area_in_info = mRightInLinker.GetAreaInInfo();
        var layer = area_in_info.mStageArea.GetDefaultLayer();
        gameObject.layer = layer.Layer;
        transform.parent = area_in_info.mStageArea.GetLayerTrans(layer);
        transform.position = SingletonMonoBehaviour<GameScene>.Instance.GetAreaCharaPosition(
            area_in_info.mStageArea, area_in_info.mPosition);
        Appear();

        Sm.Set(this, ExeWalk);
    }

    public void GuideTo(Transform trans)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // The first step of ExeWalk overwrites this with the current stop's anchor.
        mGuideTo = trans;
    }

    public void ResetGuideTo()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        mGuideTo = null;
    }

    void Update()
    {
        if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable()) { return; }

        Sm.Update(this);
    }

    public SmKeeper GetSmKeeper() { return mSm.Get; }

    protected override void TryStartSelfTalk()
    {
        if (IsSoonFromLastTalk())
        {
            return;
        }

        if (!GhostUtil.CalcIsPlayerNear(this))
        {
            return;
        }

        // The left and Bergmann idles cycle their own arrays and report progress 0 or 1 when
        // TryStartSelfTalkAndGoNext returns true.
        if (Sm.IsStateAny(this, ExeIdleAtLeft))
        {
            if (TryStartSelfTalkAndGoNext(mTalkAtLeft, ref mTalkAtLeftIdx))
            {
                TryProgressThisGhost(0);
            }
        }
        else if (Sm.IsState(this, ExeIdleAtBergmann))
        {
            if (TryStartSelfTalkAndGoNext(mTalkAtBergman, ref mTalkAtBergmannIdx))
            {
                TryProgressThisGhost(1);
            }
        }
    }
}
