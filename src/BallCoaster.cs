/*
 * Runs a museum ball coaster whose twinkles and repair points are paired by index. While a twinkle
 * is bright over a crashed point, Update calls the ghost to it, and FixDamage repairs the point
 * whose twinkle matches the anchor. Init sets the starting state from stage progress.
 * StartBallFlow releases balls one per lap time, and OnEnable restores a running flow with the
 * balls already spread out. Open switches on the lamp, emission and ambient sound, and a player
 * who stays near the cleared machine long enough triggers a monologue and an achievement.
 */
using UnityEngine;
using UniRx.Async;

public class BallCoaster : CacheBehaviour, IUseStartDemo, IRiddle, IGate
{
    public Vector3 mScreenCenter;
    public Vector3 mScreenSize;

    /// <summary>
    /// Seconds the player must stay in the stare box before the reaction fires; the timer then
    /// restarts from zero.
    /// </summary>
    private const float cStareTimeMax = 28.0f;
    // 有効な時に右下に立つと見てるフリをする
    public Vector3 mAfterClearStareCheckSize;

    public float mBallFlowLapTime = 2.0f;
    public int mDemoBallFlowStartShowNum = 5;
    /// <summary>
    /// Index of the next ball to release; -1 means no release is in progress.
    /// </summary>
    private int mBallFlowStartIdx = -1;

    public HoldableObject mBlackLight;

    public GhostReception mGhost;
    public Lamp mSelfLamp;
    public Vector3 mBallShootOffset;

    [SerializeField, IdxChilds("PhosphorescenceTwinkle{0}")] private PhosphorescenceTwinkle[] mTwinkles;
    [SerializeField, IdxChilds("BallCoasterRepairPoint{0}")] private BallCoasterRepairPoint[] mRepairPoints;
    [SerializeField, Child(nameof(StepLadder))] private Transform mStepLadder;
    [SerializeField, IdxChilds("Balls/BallCoasterBall{0}")] private Animator[] mBallCoasterBalls;

    [SerializeField, Child("BallCoaster_e")] private SpriteRenderer mEmission;
    [SerializeField, Child("BallCoaster_outofservice")] private SpriteRenderer mOutOfService;
    [SerializeField] private AudioSource mEnvironmentSound;

    private bool mIsStartBallFlow;

    private float mBallFlowWaitTime;

    private float mStareTime;

    public override bool InitCache()
    {
        base.InitCache();
        return true;
    }

    public void Init()
    {
        foreach (var twinkle in mTwinkles)
        {
            twinkle.Init();
        }

        // Cleared progress starts repaired with balls running; all repairs done starts repaired with
        // balls hidden; no progress starts crashed with balls hidden.
        if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Museum_ClearReception))
        {
            mIsStartBallFlow = true;
            // The loop runs over the twinkle count but indexes repair points, so both arrays need
            // the same length.
            for (var i = 0; i < mTwinkles.Length; i++)
            {
                mRepairPoints[i].InitRepaired();
            }
            KuuGo.Activate(mBallCoasterBalls);
            return;
        }
        else if (GameScene.Instance.IsDoneProgressEnum(StageProgress.Museum_ReceptionFixAll))
        {
            mIsStartBallFlow = false;
            for (var i = 0; i < mTwinkles.Length; i++)
            {
                mRepairPoints[i].InitRepaired();
            }
            KuuGo.Deactivate(mBallCoasterBalls);
            return;
        }
        else
        {
            mIsStartBallFlow = false;
            for (var i = 0; i < mTwinkles.Length; i++)
            {
                mRepairPoints[i].InitCrashed();
            }
            KuuGo.Deactivate(mBallCoasterBalls);
        }
    }

    private void Update()
    {
        for (var i = 0; i < mTwinkles.Length; i++)
        {
            if (mTwinkles[i].IsBright())
            {
                if (mRepairPoints[i].IsCrashed())
                {
                    mGhost.TryCallToPoint(mTwinkles[i].transform);
                }
            }
        }

        // Staggered release: the wait starts at 0, so ball 0 goes out on the first frame, then one
        // ball per lap time. With 2.0 s laps and five balls, the last leaves after 8 s and the
        // index returns to -1.
        if (mBallFlowStartIdx >= 0)
        {
            mBallFlowWaitTime -= KuuTime.Dt;
            if (mBallFlowWaitTime <= 0)
            {
                mBallCoasterBalls[mBallFlowStartIdx].gameObject.SetActive(true);
                mBallCoasterBalls[mBallFlowStartIdx].Play("Running");
                mBallFlowWaitTime = mBallFlowLapTime;
                mBallFlowStartIdx++;
                if (mBallFlowStartIdx >= mBallCoasterBalls.Length)
                {
                    mBallFlowStartIdx = -1;
                }
            }
        }

        // Ball release and ghost calling above also run while the game is not playable; only the
        // stare check needs play.
        if (!GameScene.Instance.IsPlayable())
        {
            return;
        }

        if (IsCleared())
        {
            // なんかLissanaがすげー見てたら認知して解放(ゲームでは直接関係なし)
            if (KuuVec.IsInBoxXy(Player.Instance.transform.position, transform.position, mAfterClearStareCheckSize))
            {
                mStareTime += KuuTime.Dt;
                if (mStareTime >= cStareTimeMax)
                {
                    GameScene.Instance.Monologue.PlayTextByKey("Monologue/Museum", "BallCoasterStare");
                    GlobalReference.gi().TryUnlockAchievement(eAchievement.Light);
                    mStareTime = 0.0f;
                }
            }
            else
            {
                // 離れたらクリア
                mStareTime = 0.0f;
            }
        }
    }

    public Object GetContext()
    {
        return this;
    }

    public void FixDamage(Transform fix_anchor)
    {
        // The anchor is matched by reference against twinkle transforms; an unmatched anchor logs
        // an error and repairs nothing.
        for (var i = 0; i < mTwinkles.Length; i++)
        {
            if (mTwinkles[i].transform == fix_anchor)
            {
                mRepairPoints[i].Repair();
                return;
            }
        }

        Debug.LogError("Unreachable");
    }

    /// <summary>
    /// Clamps a point into the box centred at this position plus mScreenCenter; points inside come
    /// back unchanged.
    /// </summary>
    public Vector3 LimitScreenBounds(Vector3 position)
    {
        var bounds = new Bounds(transform.position + mScreenCenter, mScreenSize);
        return bounds.ClosestPoint(position);
    }

    public bool IsCleared()
    {
        return mGhost.IsCleared();
    }

    public UniTask Clear()
    {
        return mGhost.Clear();
    }

    public Transform GetStepLadder()
    {
        return mStepLadder;
    }

    public void StartBallFlow()
    {
        // Update picks this up on its next run and releases ball 0 at once.
        mBallFlowStartIdx = 0;
        mBallFlowWaitTime = 0f;
        mIsStartBallFlow = true;
    }

    private void OnEnable()
    {
        // Brings back a flow that had already started. Any staggered release is cancelled, and
        // each ball is pushed i laps into Running, so with 2.0 s laps ball 2 starts 4 s in.
        if (mIsStartBallFlow)
        {
            mBallFlowStartIdx = -1;
            mBallFlowWaitTime = 0f;

            for (var i = 0; i < mBallCoasterBalls.Length; i++)
            {
                var ball = mBallCoasterBalls[i];
                ball.gameObject.SetActive(true);
                ball.Play("Running");
                ball.Update(i * mBallFlowLapTime);
            }
        }
    }

    public bool IsOpen()
    {
        return IsCleared();
    }

    public async UniTask Open()
    {
        // Staged reveal of about 3 s: the lamp with a sound, a second, the emission with the same
        // sound, a second, then ambient sound on and the out-of-service sign off, and one more
        // second.
        AudioManager.gi().Play2dSe(SeList.se044);
        mSelfLamp.Show();
        await KuuTime.Wait(1.0f);

        AudioManager.gi().Play2dSe(SeList.se044);
        mEmission.gameObject.SetActive(true);
        await KuuTime.Wait(1.0f);
        mEnvironmentSound.gameObject.SetActive(true);
        mOutOfService.gameObject.SetActive(false);

        await KuuTime.Wait(1.0f);
    }

    public void OpenNoReaction()
    {
        mEnvironmentSound.gameObject.SetActive(true);
        mSelfLamp.Show();
        mEmission.gameObject.SetActive(true);
        mOutOfService.gameObject.SetActive(false);
    }

    public void CloseNoReaction()
    {
        mEnvironmentSound.gameObject.SetActive(false);
        mSelfLamp.Hide();
        mEmission.gameObject.SetActive(false);
        mOutOfService.gameObject.SetActive(true);
    }

    /// <summary>
    /// ボールの発射位置を取得
    /// </summary>
    public Vector3 GetBallShootPos()
    {
        return transform.TransformPoint(mBallShootOffset);
    }
}
