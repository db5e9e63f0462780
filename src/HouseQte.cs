/*
 * Runs a scripted scene as a fixed chain of fifteen state-machine nodes that NextSm steps through
 * one at a time: idle, then seven demo tasks alternating with six play states, ending in a cleared
 * state. Play states run every frame through MyUpdate and call NextSm when their goal is met. Demo
 * tasks await a SceneDemo and then call NextSm themselves. State carries between nodes: the item
 * index chosen in play 1 picks the demo 2 script, and the gift box shown in play 4 is hidden in
 * play 6. Init must fill the list before the sequence starts.
 */
using System.Collections.Generic;
using System.Linq;
using KuuLibrary;
using UniRx.Async;
using UnityEngine;
using UnityEngine.InputSystem;

public class HouseQte : CacheBehaviour, IUseSm, IRiddle
{
    public SceneDemo[] mSceneDemos;

    /// <summary>
    /// Each node has exactly one field set through its factory. NextSm checks mExe first and
    /// otherwise calls mTaskFunc.
    /// </summary>
    private struct SmNode
    {
        public SmExe mExe;
        public SmTaskFunc mTaskFunc;
        
        public static SmNode Exe(SmExe exe) => new SmNode {mExe = exe};
        public static SmNode Task(SmTaskFunc task_func) => new SmNode {mTaskFunc = task_func};
    }
    
    [Me, SerializeField] private SmKeeperObj mSm;
    private List<SmNode> mSmNodeList = new List<SmNode>();
    /// <summary>
    /// Index of the current node in mSmNodeList. It starts at 0 (ExeIdle) and only NextSm moves it
    /// forward.
    /// </summary>
    private int mSmNodeItr;

    public GhostBase mGhostFriendD;

    public Transform[] mStartDeleteObjects;
    
    public GhostHouseQteGirl mGhostGirl;
    public GhostHouseQteA mGhostFriendA;
    
    public HoldableObject[] mQte1Holdables;
    /// <summary>
    /// Set in ExePlay1 and read in TaskDemo2 as an index into mQte1ClearDemoScrs, so that array
    /// must line up with mQte1Holdables.
    /// </summary>
    private int mQte1ClearItemIdx;
    public TextAsset[] mQte1ClearDemoScrs;
    public BoxCollider2D mQte1CheckArea;
    public Lamp mQte1Lamp;

    [Child("PlayerTrailer")] 
    [SerializeField]
    private PlayerTrailer mQte2Trailer;
    /// <summary>
    /// Index of the next talk in mQte2TalkInfos to play; it is never reset.
    /// </summary>
    private int mQte2TalkIdx;
    [System.Serializable]
    public struct Qte2TalkInfo
    {
        public float mDis;
        public TextAsset mTalkScr;
    }
    public Qte2TalkInfo[] mQte2TalkInfos;
    public float mQte2CompleteDis;
    
    [Child("TwinkleDirector")]
    [SerializeField]
    private HouseQteTwinkleDirector mQte3TwinkleDirector;

    [Child("GiftBox")]
    [SerializeField]
    private GiftBox mQte4GiftBox;

    public BoxCollider2D mQte5CheckArea;

    [Child("Cake")]
    [SerializeField]
    private HouseQteCake mQte6Cake;
    public Vector3 mRoomSwitchGuideOffset;

    /// <summary>
    /// Calling this twice would append the nodes again, so the list is built once.
    /// </summary>
    public void Init()
    {
        Sm.Set<IUseSm>(this, ExeIdle);
        mSmNodeItr = 0;
        mSmNodeList.Add(SmNode.Exe(ExeIdle));//0
        mSmNodeList.Add(SmNode.Task(TaskDemo1));//1
        mSmNodeList.Add(SmNode.Exe(ExePlay1));//2
        mSmNodeList.Add(SmNode.Task(TaskDemo2));//3
        mSmNodeList.Add(SmNode.Exe(ExePlay2));//4
        mSmNodeList.Add(SmNode.Task(TaskDemo3));//5
        mSmNodeList.Add(SmNode.Exe(ExePlay3));//6
        mSmNodeList.Add(SmNode.Task(TaskDemo4));//7
        mSmNodeList.Add(SmNode.Exe(ExePlay4));//8
        mSmNodeList.Add(SmNode.Task(TaskDemo5));//9
        mSmNodeList.Add(SmNode.Exe(ExePlay5));//10
        mSmNodeList.Add(SmNode.Task(TaskDemo6));//11
        mSmNodeList.Add(SmNode.Exe(ExePlay6));//12
        mSmNodeList.Add(SmNode.Task(TaskDemo7));//13
        mSmNodeList.Add(SmNode.Exe(ExeCleared));//14
    }

    /// <summary>
    /// Starts the chain only from the idle state, so enabling the object again in a later state
    /// does not restart it.
    /// </summary>
    private void OnEnable()
    {
        if (Sm.IsState<IUseSm>(this, ExeIdle))
        {
            StartSequence().Forget();
        }
    }

    /// <summary>
    /// True only while idle, when friend D is cleared or the debug E key is pressed.
    /// </summary>
    public bool IsReadyToStart()
    {
        if (Sm.IsState<IUseSm>(this, ExeIdle))
        {
            if (mGhostFriendD.IsCleared())
            {
                return true;
            }
            
            if (MyInput.gi().GetDebugKey(Key.E)) return true;
        }

        return false;
    }
    
    public SmKeeper GetSmKeeper() => mSm.Get;

    /// <summary>
    /// After NextSm starts TaskDemo1, this waits until that demo's own NextSm has reached ExePlay1.
    /// </summary>
    private async UniTask StartSequence()
    {
        NextSm();
        await UniTask.WaitUntil(() =>
            {
                return Sm.IsState<IUseSm>(this, ExePlay1);
            },
            PlayerLoopTiming.Update
        );
    }

    private void NextSm()
    {
        // With 15 nodes, the last index is 14 (ExeCleared), so a call there logs an error and
        // changes nothing. With an empty list, Count - 1 is -1, so it also returns.
        if (mSmNodeItr >= mSmNodeList.Count - 1)
        {
            Debug.LogError($"最後のノード({mSmNodeItr})なのに次に行こうとした");
            return;
        }

        var node = mSmNodeList[mSmNodeItr + 1];
        // The index moves forward before the task function is invoked. A task that reaches its own
        // NextSm therefore advances from the updated position.
        mSmNodeItr++;

        if (node.mExe != null)
            Sm.Set<IUseSm>(this, node.mExe);
        else
            Sm.SetTask<IUseSm>(this, node.mTaskFunc());
    }

    public bool IsCleared()
    {
        return Sm.IsState<IUseSm>(this, ExeCleared);
    }

    public void MyUpdate()
    {
        Sm.Update<IUseSm>(this);
    }

    private void ExeIdle()
    {
    }

    private void ExePlay1()
    {
        if (Sm.IsFirstStep<IUseSm>(this))
        {
            // これ以前に全てのフラグが立っていると起き上がるインタラクションが消えるのでここで消すわけ
            GameScene.Instance.ClearProgressEnum(StageProgress.House_StartHouseQte);

            mQte1CheckArea.gameObject.SetActive(true);
        }

        // Both checks run every frame. Example: holding mQte1Holdables[2] inside the area sets
        // mQte1ClearItemIdx to 2, so TaskDemo2 plays mQte1ClearDemoScrs[2].
        if (KuuBounds.ContainsXy(mQte1CheckArea.bounds, Player.Instance.transform.position))
        {
            if (mQte1Holdables.Any(x => Player.Instance.IsHoldObj(x)))
            {
                mQte1ClearItemIdx = KuuArray.IndexOf(mQte1Holdables, Player.Instance.GetHoldObj<HoldableObject>());
                NextSm();
            }
        }
    }

    private void ExePlay2()
    {
        if (Sm.IsFirstStep<IUseSm>(this))
        {
            mGhostFriendA.StartChase();
            mGhostGirl.StartChase();
            mQte2Trailer.StartTrail(KuuComp.Get<Rigidbody2D>(this, Player.Instance), Player.Instance.IsLookRight());
            ActionGuideCtrl.gi().ShowGuide(Player.Instance, eActionTips.MoveRun);
        }

        // Talks and completion are checked only while no talk is playing. Talks fire strictly in
        // order, so mDis values should rise. Example: mDis 100 and 300 with mQte2CompleteDis 500
        // gives talks at 100 and 300, then advances at 500. If TryStartTalk returns null, the same
        // talk is tried again next frame.
        if (!GameScene.Instance.IsTalkPlaying())
        {
            if (mQte2TalkIdx < mQte2TalkInfos.Length)
            {
                if (mQte2Trailer.GetTotalDis() >= mQte2TalkInfos[mQte2TalkIdx].mDis && 
                    GameScene.Instance.TryStartTalk(mGhostGirl, mQte2TalkInfos[mQte2TalkIdx].mTalkScr) != null)
                {
                    ActionGuideCtrl.gi().HideGuide();
                    mQte2TalkIdx++;
                }
            }
            else if (mQte2Trailer.GetTotalDis() >= mQte2CompleteDis)
            {
                NextSm();
            }
        }
    }

    /// <summary>
    /// The director's MyUpdate is driven only from here, so its progress demos run only during this
    /// state.
    /// </summary>
    private void ExePlay3()
    {
        if (Sm.IsFirstStep<IUseSm>(this))
        {
            mQte3TwinkleDirector.StartPlay().Forget();
        }

        // 会話中にカード取得したパターンなどはplayerがbind継続してるので、cnt==maxになるまで待たないとやばい
        mQte3TwinkleDirector.MyUpdate();
        if (mQte3TwinkleDirector.IsComplete())
        {
            NextSm();
        }
    }

    private void ExePlay4()
    {
        if (Sm.IsFirstStep<IUseSm>(this))
        {
            mQte4GiftBox.gameObject.SetActive(true);
            ActionGuideCtrl.gi().TryShowGuide(mQte4GiftBox, eActionTips.Open);
        }

        if (mQte4GiftBox.IsTouched())
        {
            NextSm();
        }
    }

    /// <summary>
    /// There is no first-step setup here; mQte5CheckArea is used exactly as it is.
    /// </summary>
    private void ExePlay5()
    {
        if (KuuBounds.ContainsXy(mQte5CheckArea.bounds, Player.Instance.transform.position))
        {
            NextSm();
        }
    }

    private void ExePlay6()
    {
        if (Sm.IsFirstStep<IUseSm>(this))
        {
            mQte4GiftBox.gameObject.SetActive(false);
            mQte6Cake.gameObject.SetActive(true);
        }
            
        // The guide is requested every frame with the offset, not only on the first step.
        ActionGuideCtrl.gi().TryShowGuide(mQte6Cake, eActionTips.TurnOff, mRoomSwitchGuideOffset);

        if (mQte6Cake.IsTouched())
        {
            NextSm();
        }
    }

    private void ExeCleared()
    {
        
    }

    /// <summary>
    /// TaskDemo1 to TaskDemo7 use mSceneDemos[0] to [6] in turn, so the array needs at least seven
    /// entries.
    /// </summary>
    private async UniTask TaskDemo1()
    {
        KuuGo.Deactivate(mStartDeleteObjects);
        GameUiPanel.gi().GetDemoWipe().ShowNow();
        await mSceneDemos[0].StartDemo(NovelViewType.Balloon);

        NextSm();
    }

    private async UniTask TaskDemo2()
    {
        KuuGo.Deactivate(mQte1CheckArea);
        mQte1Lamp.CloseNoReaction();

        mSceneDemos[1].ReplaceScript(mQte1ClearDemoScrs[mQte1ClearItemIdx]);
        await mSceneDemos[1].StartDemo(NovelViewType.Balloon);

        NextSm();
    }

    private async UniTask TaskDemo3()
    {
        // Undoes the chase and trail started in ExePlay2's first step.
        mGhostFriendA.EndChase();
        mGhostGirl.EndChase();
        mQte2Trailer.EndTrail();
        ActionGuideCtrl.gi().HideGuide();

        await mSceneDemos[2].StartDemo(NovelViewType.Balloon);

        NextSm();
    }

    private async UniTask TaskDemo4()
    {
        // EndPlay dismounts the player and removes the held object before the next demo plays.
        await mQte3TwinkleDirector.EndPlay();
        await mSceneDemos[3].StartDemo(NovelViewType.Balloon);

        NextSm();
    }

    private async UniTask TaskDemo5()
    {
        ActionGuideCtrl.gi().HideGuide();
        await mSceneDemos[4].StartDemo(NovelViewType.Balloon);
        
        NextSm();
    }

    private async UniTask TaskDemo6()
    {
        // The bound animation is not awaited, so it runs alongside the demo.
        Player.Instance.StartBindWithOnetimeAnim(PlayerAction.falloverslow).Forget();
        await mSceneDemos[5].StartDemo(NovelViewType.Balloon);

        // falloverslow の後に、「ぎゃー」と言ったらアニメ戻すまでの間でbind解除してしまうので、このタイミングで解除する
        Player.Instance.EndBind();

        NextSm();
    }

    private async UniTask TaskDemo7()
    {
        ActionGuideCtrl.gi().HideGuide();
        await mSceneDemos[6].StartDemo(NovelViewType.Balloon);

        NextSm();
    }
}
