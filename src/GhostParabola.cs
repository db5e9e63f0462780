/*
 * Runs a riddle exchange with a Parabola. When the player is near the parabola's talk anchor, an
 * idle ghost starts a default line and moves to riddle talking. OnParabolaAnswer counts an answer
 * only while talking after 0.45 s or during the answer window. A counted answer moves to
 * ExeSuccessAnswer, from which TryStartSelfTalk plays the next riddle line. A missed window drops
 * through a 2 s delay back to idle, and finishing the last riddle line clears the ghost.
 */
using UnityEngine;
using KuuLibrary;
using KuuStandard;
using UniRx.Async;

public class GhostParabola : Ghost, IUseSm
{
    public Parabola mParabola;

    public TextAsset[] mParabolaTalks;

    [SerializeField] [Me] SmKeeperObj mSm;

    /// <summary>
    /// While this is set, GetTalkRoot places speech at the parabola instead of the ghost.
    /// </summary>
    bool mIsParabolaTalking;

    /// <summary>
    /// -1 so the first riddle line started after an answer is 0.
    /// </summary>
    int mParabolaTalkIdx = -1;
    bool mIsGetAnswer;

    public override void Init()
    {
        base.Init();

        Sm.Set(this, ExeIdle);

        mParabola.InitHost(this);
    }

    public override Vector3 GetTalkRoot()
    {
        if (mIsParabolaTalking)
        {
            return mParabola.GetTalkRoot();
        }
        else
        {
            return base.GetTalkRoot();
        }
    }

    protected override void Update()
    {
        base.Update();

        // The Sm keeper steps only while the ghost exists, is not cleared and can act.
        if (!IsExistAndNotCleared())
        {
            return;
        }

        if (!IsCanAction())
        {
            return;
        }

        Sm.Update(this);
    }

    void ExeIdleDelay()
    {
        if (Sm.IsGrEqTime(this, 2f))
        {
            Sm.Set(this, ExeIdle);
        }
    }

    void ExeIdle()
    {
    }

    void ExeParabolaTalking()
    {
        if (!IsCurrentSelfTalking())
        {
            if (mParabolaTalkIdx == mParabolaTalks.Length - 1)
            {
                Sm.Set(this, ExeIdle);
                mIsParabolaTalking = false;
                Clear().Forget();
            }
            else
            {
                Sm.Set(this, ExeWaitAnswer);
            }
        }
    }

    void ExeWaitAnswer()
    {
        if (mIsGetAnswer)
        {
            Sm.Set(this, ExeSuccessAnswer);
        }
        else if (Sm.IsGrEqTime(this, 2f))
        {
            // With no answer within 2 s, the state waits 2 s more in ExeIdleDelay before idling.
            Sm.Set(this, ExeIdleDelay);
        }
    }

    void ExeSuccessAnswer()
    {
    }

    // Public

    public void OnParabolaAnswer()
    {
        if (!IsExistAndNotCleared())
        {
            return;
        }

        // 途中答え
        if (Sm.IsState(this, ExeParabolaTalking) && Sm.IsGrEqTime(this, 0.45f) ||
            Sm.IsState(this, ExeWaitAnswer))
        {
            // Marks the answer and cuts the current line, so ExeParabolaTalking moves on to
            // ExeWaitAnswer and from there to ExeSuccessAnswer.
            if (mParabolaTalkIdx <= mParabolaTalks.Length - 1)
            {
                mIsGetAnswer = true;
                if (IsCurrentSelfTalking())
                {
                    StopSelfTalkForce();
                }
            }
        }
    }

    protected override void TryStartSelfTalk()
    {
        if (IsSoonFromLastTalk())
        {
            return;
        }

        if (GhostUtil.CalcIsPlayerNear(mParabola.GetTalkAnchor()))
        {
            if (Sm.IsState(this, ExeIdle))
            {
                if (StartTalk(mSelfTalkDefalts[mSelfTalkDefaultIdx]))
                {
                    mSelfTalkDefaultIdx = KuuMath.Mod(mSelfTalkDefaultIdx + 1, mSelfTalkDefalts.Length);

                    Sm.Set(this, ExeParabolaTalking);
                    // -1 marks that the default line is playing, so the first riddle line after an
                    // answer is 0.
                    mParabolaTalkIdx = -1;
                    mIsParabolaTalking = true;
                    mIsGetAnswer = false;
                }
            }
            else if (Sm.IsState(this, ExeSuccessAnswer))
            {
                // ExeSuccessAnswer is left only here, which plays the next riddle line once the
                // player is near the parabola.
                // The index advances only if the talk started, so a refused line is retried.
                if (StartTalk(mParabolaTalks[mParabolaTalkIdx + 1]))
                {
                    mParabolaTalkIdx++;
                    Sm.Set(this, ExeParabolaTalking);
                    mIsParabolaTalking = true;
                    mIsGetAnswer = false;
                }
            }
        }
        else
        {
            // Leaving the parabola's range drops the riddle back to idle and falls back to the
            // base self talk.
            Sm.Set(this, ExeIdle);

            base.TryStartSelfTalk();

            // The talk root goes back to the ghost only if a base line actually started.
            if (IsCurrentSelfTalking())
            {
                mIsParabolaTalking = false;
            }
        }
    }

    public SmKeeper GetSmKeeper() { return mSm.Get; }
}
