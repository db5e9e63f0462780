/*
 * Runs a riddle as an ordered list of steps: ExePlay1, then the TaskDemo1 cutscene, then the final
 * ExeCleared state, advanced only by NextSm. ExePlay1 starts or stops background music after
 * mBgmDelayTime and counts time the player walks while no monologue plays. It plays one monologue
 * line each time that count passes the next threshold, and after the last line moves on once the
 * count passes mClearWalkTime. IsCleared is true once the last state is reached.
 */
using constant;
using UniRx.Async;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SeasideMoon : CacheBehaviour, IUseSm, IRiddle
{

    [SerializeField, Me(isGet = true)] SmKeeperObj mSm;

    int mSmNodeItr;

    List<SmNode> mSmNodeList = new List<SmNode>();

    public SceneDemo mClearDemo;
    public GhostBase mGhostGirl;
    public Vector3 mGhostGirlLocalOffset;

    public float[] mMonologueWalkTimes;
    int mMonologueIdx;

    public float mClearWalkTime;
    float mWalkTime;

    public float mBgmDelayTime = 3;

    [EnumString(typeof(BgmList))] public string mBgmDelayPlay = "Non";

    private void Awake()
    {
        // The state machine and mSmNodeItr both start at the first node, so the index in NextSm
        // matches the running state.
        Sm.Set(this, ExePlay1);

        mSmNodeItr = 0;
        mSmNodeList.Add(SmNode.Exe(ExePlay1));
        mSmNodeList.Add(SmNode.Task(TaskDemo1));
        mSmNodeList.Add(SmNode.Exe(ExeCleared));
    }

    public SmKeeper GetSmKeeper()
    {
        return mSm.Get;
    }

    #region ========== シーケンス管理 ==========

    private void NextSm()
    {
        //最後を終点としてnext無し
        if (mSmNodeItr >= mSmNodeList.Count - 1)
        {
            // ExeCleared is the end, so advancing from it only logs an error.
            Debug.LogError($"最後のノード({mSmNodeItr})なのに次に行こうとした");
            return;
        }

        var next_node = mSmNodeList[mSmNodeItr + 1];
        ++mSmNodeItr;

        // A node holds either a state method or a task factory. The task is only created and
        // started here, when its node is reached.
        if (next_node.mExe != null)
        {
            Sm.Set(this, next_node.mExe);
        }
        else
        {
            Sm.SetTask(this, next_node.mTaskFunc());
        }
    }


    #endregion


    private struct SmNode
    {
        public static SmNode Exe(SmExe exe)
        {
            return new SmNode()
            {
                mExe = exe
            };
        }

        public static SmNode Task(SmTaskFunc task_func)
        {
            return new SmNode()
            {
                mTaskFunc = task_func
            };
        }

        public SmExe mExe;
        public SmTaskFunc mTaskFunc;
    }

    public bool IsCleared()
    {
        return Sm.IsState(this, ExeCleared);
    }

    private void Update()
    {
        if (GameScene.Instance.IsPlayable())
        {
            Sm.Update(this);
        }
    }

    private void ExePlay1()
    {
        //----------遅延して音を鳴らす----------
        if(Sm.IsTime(this, mBgmDelayTime))
        {
            var bgm_list = SoldanexEnum.Parse<BgmList>(mBgmDelayPlay, BgmList.Non);
            // A name that parses to Non stops the music instead of playing it.
            if(bgm_list != BgmList.Non)
            {
                AudioManager.gi().PlaySimpleLoopBgm(mBgmDelayPlay);
            }
            else
            {
                AudioManager.gi().StopBgm();
            }
        }




        //モノローグが再生されていない時
        if (GameScene.Instance.Monologue.IsIdle())
        {
            //プレイヤーが歩いている時間を数える
            if (Player.Instance.IsWalk())
            {
                mWalkTime += SoldanexTime.Dt;
            }

            //モノローグ終わってなかったら
            if (mMonologueIdx < mMonologueWalkTimes.Length)
            {
                // At most one line plays per frame. With thresholds {2, 5}, EmptyRoom0 plays after
                // 2 s of walking and EmptyRoom1 after 5 s.
                if (mWalkTime > mMonologueWalkTimes[mMonologueIdx])
                {
                    GameScene.Instance.Monologue.PlayTextByKeyIfIdle("Monologue/Seaside", $"EmptyRoom{mMonologueIdx}");
                    ++mMonologueIdx;
                }
            }
            //モノローグを全部再生した
            else if(mWalkTime > mClearWalkTime)
            {
                NextSm();
            }
        }
    }


    void ExeCleared()
    {
    }

    private async UniTask TaskDemo1()
    {
        //プレイヤーの位置に合わせて配置する
        mGhostGirl.transform.position = Player.Instance.transform.position + mGhostGirlLocalOffset;
        await mClearDemo.StartDemo(NovelViewType.Balloon);
        // Moves to ExeCleared once the demo finishes.
        NextSm();
    }

    public UniTask Clear()
    {
        return UniTask.CompletedTask;
    }

}
