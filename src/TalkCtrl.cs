/*
 * Holds the single playing NovelEngine for talk and demo scripts, along with the message views it
 * draws into. Each process ID maps to a host and a view index, and the empty ID is the main story.
 * TryStartTalk starts ordinary talk only when nothing is playing and resets all hosts.
 * InitTalkHostAndNovel ends the current novel and registers a demo host for one process without
 * dropping the others. Update moves each balloon view to its host's talk root on screen every
 * frame, and releases all state once the novel has ended.
 */
using System.Collections.Generic;
using System.Linq;
using Constant;
using UniRx.Async;
using KuuLibrary.Kui;
using UnityEngine;
using Kuu.Core.NovelEngine;
using KuuLibrary;
using Object = UnityEngine.Object;

/*
 会話を管理するクラスです
 */
public class TalkCtrl : CacheBehaviour
{
    [SerializeField,Me(true)]
    private NovelEventer mSelfTalkNovelEventer;
    
    private NovelEngine mPlayingNovel;
    // どのホストがメインストーリーでないスクリプト（バックログ記録なし）を呼び出しているか
    // processIDは実処理プロセスと関連付いたIDのみ
    // DIコンテナを使っていないので、子孫処理では親処理のホストが引き継がれる
    // 「""」はメインストーリー再生を示すProcessIDです この場合だけNovelがメインである
    private readonly Dictionary<string, ITalkHost> mCurrentHosts = new Dictionary<string, ITalkHost>();
    // どのビューを使っているか
    private readonly Dictionary<string, int> mCurrentViewIndices = new Dictionary<string, int>();
    // 使用するビュー
    private readonly List<IKuuNovelMessageView> mViews = new List<IKuuNovelMessageView>();
    private bool mIsDemoTalk;
    
    public bool IsTalkPlaying()
    {
        // Hosts stay registered until the frame after the novel ends, when Update's else branch
        // clears them.
        return mCurrentHosts.Count > 0;
    }

    /**
     * 指定プロセスのホストのビューを指定座標に強制的に移動させます
     */
    public void SetTalkBalloonPos(float row,float offset_x,float tip_pos,string process_id="")
    {
        // 口のある存在ならば
        if (mCurrentHosts[process_id].ViewType == NovelViewType.Balloon)
        {
            // 座標を移動する
            (mViews[mCurrentViewIndices[process_id]] as TalkBalloon).SetPosition(row,offset_x,tip_pos);
        }
        else
        {
            // Only balloon views can be moved, so other view types fail here. A process ID with no
            // registered host already fails at the dictionary lookup.
            throw new System.InvalidOperationException($"位置を動かせないViewTypeです: {mCurrentHosts[process_id].ViewType}");
        }
    }
    
    /**
     * すべての吹き出しビューを指定座標に移動させます
     */
    public void SetTalkBalloonPosAll(float row,float offset_x,float tip_pos)
    {
        foreach (var view in mViews)
        {
            if (view is TalkBalloon talkBalloon)
            {
                talkBalloon.SetPosition(row,offset_x,tip_pos);
            }
        }
    }

    public void SetTalkBalloonPos(float row,float offset_x,float tip_pos,int view_id)
    {
        // view_id indexes mViews directly rather than going through a process ID.
        if (mViews[view_id] is TalkBalloon talkBalloon)
        {
            talkBalloon.SetPosition(row,offset_x,tip_pos);
        }
        else
        {
            throw new System.InvalidOperationException(
                "位置を動かせないViewです: " + mViews[view_id].GetType().Name);
        }
    }

    /**
     * 現在ストーリーを再生中でなければストーリーを開始します
     * 開始した場合は再生するNovelEngineを、開始できなかった場合はnullを返します
     */
    public NovelEngine TryStartTalk(ITalkHost host,TextAsset novel_script)
    {
        // While a novel is still playing, new talk is refused and the caller gets null, so self
        // talk can't interrupt another talk or a demo.
        if (mPlayingNovel != null && !mPlayingNovel.IsEnd())
        {
            return null;
        }
        
        // Marks this as ordinary talk, which TryEndNoDemoTalk is allowed to end.
        mIsDemoTalk = false;
        // The ended novel's hosts and view indices go with it. The empty process ID marks the main
        // story, which always uses view 0.
        mCurrentHosts.Clear();
        mCurrentViewIndices.Clear();
        mCurrentHosts[""] = host;
        mCurrentViewIndices[""] = 0;
        mViews.Clear();
        // Views are rebuilt from the new host.
        mViews.AddRange(NovelViewHelper.GetViews(host,SingletonMonoBehaviour<GameScene>.Instance.GetGameUiPanel()));
        // 吹き出しなら位置をリセットする
        if (host.ViewType == NovelViewType.Balloon)
        {
            // Every balloon starts each new talk from its default position.
            foreach (var view in mViews)
            {
                (view as TalkBalloon).ResetPosition();
            }
        }
        IKuuNovelMessagePresenter presenter = new KuuDefaultNovelMessagePresenter();
        // NovelEngineを生成: まずViewとプレゼンターを設定する
        presenter.SetViews(mViews);
        // The novel loads through mSelfTalkNovelEventer with a fresh presenter that holds the
        // rebuilt views.
        mPlayingNovel = mSelfTalkNovelEventer.LoadNovel(novel_script, presenter);
        return mPlayingNovel;
    }

    /**
     * デモなどで会話スクリプトを再生する前に強制的に会話を明け渡して始めるために実行します
     */
    public async UniTask InitTalkHostAndNovel(ITalkHost host, NovelEngine playing_novel_engine,int viewIndex,string process_id)
    {
        // すでになにか処理中なら 先にその処理を終了させる それはASyncが終わるまで待たされる
        if (mPlayingNovel != null)
        {
            // Waits for the current novel to finish ending before the demo takes over.
            await mPlayingNovel.SuspendEnd();
        }

        // これはデモの再生開始である
        mIsDemoTalk = true;
        // 処理かホストで登録管理
        mCurrentHosts[process_id] = host;
        // Only this process's entries are set, and other process IDs keep their hosts.
        mCurrentViewIndices[process_id] = viewIndex;
        // ここで初めてNovelが決定される
        mPlayingNovel = playing_novel_engine;
        
        // ビューを決定
        mViews.Clear();
        // Views are rebuilt from this host, and only the view at viewIndex has its balloon
        // position reset.
        mViews.AddRange(NovelViewHelper.GetViews(host,SingletonMonoBehaviour<GameScene>.Instance.GetGameUiPanel()));
        // 吹き出し位置リセット
        if (mViews[viewIndex] is TalkBalloon talkBalloon)
        {
            talkBalloon.ResetPosition();
        }
        // それをNovelに反映させる
        mPlayingNovel.SetViews(mViews);
    }
    
    public bool IsTalkHost(ITalkHost host,string process_id)
    {
        return mCurrentHosts.ContainsKey(process_id) && mCurrentHosts[process_id] == host;
    }

    /**
     * Novelを止めずにホストとビューを切り替える
     */
    public async UniTask ChangeTalkHost(ITalkHost host,int viewIndex,string process_id)
    {
        // 一旦すべて消す
        await UniTask.WhenAll(mViews.Select(it => KuuComp.Get<KuiComponent>(this,it.Window).WaitForEasedTs()));

        // もしホストが変わるならビュー全登録し直し
        if (!mCurrentHosts.ContainsKey(process_id) || host.ViewType != mCurrentHosts[process_id].ViewType)
        {
            mCurrentHosts[process_id] = host;
            mViews.Clear();
            // Here the views come from the view type, and the running novel receives the new list
            // without restarting.
            mViews.AddRange(NovelViewHelper.GetViews(host.ViewType,SingletonMonoBehaviour<GameScene>.Instance.GetGameUiPanel()));
            // 会話のビュー・プレゼンターへのビュー登録し直し
            mPlayingNovel.SetViews(mViews);
        }
        else
        {
            // バリューは一緒だから変えずにホストだけ変える
            mCurrentHosts[process_id] = host;
        }

        // The view index is updated in both branches.
        mCurrentViewIndices[process_id] = viewIndex;
    }

    public void OnSubProcessKilled(string process_id)
    {
        mCurrentHosts.Remove(process_id);
        mCurrentViewIndices.Remove(process_id);
    }

    public async UniTask TryEndNoDemoTalk()
    {
        // Demo talk is left running. Only ordinary talk that hasn't ended is suspended.
        if (!mIsDemoTalk && mPlayingNovel != null && !mPlayingNovel.IsEnd())
        {
            await mPlayingNovel.SuspendEnd();
        }
    }

    void Update()
    {
        if (mPlayingNovel != null)
        {
            var camera = Camera.main;
            // フレーム座標系からワールド座標系に変換するスケール
            var s = new Vector3(640 * 0.75f, 360 * 0.75f, 1f);
            // Example: a talk root at viewport (0.75, 0.5) becomes (0.25, 0) from the centre, and
            // scaling by 480 and 270 places the window at x 120, y 0.
            foreach (var (proc_id,view_idx) in mCurrentViewIndices)
            {
                var host = mCurrentHosts[proc_id];
                // 各プロセスは最大ひとつのViewのみを使用する
                // 口のある存在ならば
                if (host.ViewType == NovelViewType.Balloon)
                {
                    // 追跡ターゲットのゲーム内ワールド座標
                    var proj_pos = host.GetTalkRoot();
                    // カメラを使い、ワールド座標をViewport座標に変換する
                    var vpos = camera.WorldToViewportPoint(proj_pos);
                    // ビューポート座標系は0.5,0.5が中心のため、
                    // 中心基準のベクトルに戻してやるだけでよい
                    mViews[view_idx].Window.transform.localPosition =
                        Vector3.Scale(s,vpos - Vector3.one * 0.5f);
                }
            }

            // ストーリーイベントがすべて終了した場合 自身の管轄から除く処理
            if (mPlayingNovel.IsEnd())
            {
                // Dropping the ended novel here makes the next frame's else branch clear the
                // hosts, view indices and views.
                mPlayingNovel = null;
            }
        }
        else
        {
            // 管轄対象がいなくても管理配列に要素が残っていたら
            mPlayingNovel = null;
            mCurrentHosts.Clear();
            mCurrentViewIndices.Clear();
            mViews.Clear();
        }
    }


    /**
     * タイトルへ戻る際など明示的な意図で再生中のストーリーをキャンセルします
     * タスクの終了を待ちます
     */
    public async UniTask CancelPlayingNovel()
    {
        if (mPlayingNovel != null)
        {
            // State is cleared before the await, so TryStartTalk sees no playing novel while the
            // suspension is still finishing.
            var suspendTask = mPlayingNovel.SuspendEnd();
            mPlayingNovel = null;
            mViews.Clear();
            mCurrentHosts.Clear();
            mCurrentViewIndices.Clear();
            await suspendTask;
        }
    }

    private void OnDrawGizmos()
    {
        foreach (var host in mCurrentHosts.Values.Where(it => it != null))
        {
            // Draws a magenta wire sphere of radius 5 at each registered host's talk root.
            Gizmos.color = Color.magenta;
            // 追跡点の描画
            Gizmos.DrawWireSphere(host.GetTalkRoot(),5);
        }
    }
}
