/*
 * Base for ghosts that act as gates. A ghost counts as open while it exists, and clearing it plays
 * demos, opens a linked switch, advances stage and ghost-collection progress, and plays a vanish
 * effect. Two flags shape each frame. mIsExist feeds CtrlAlpha's alpha control, and mVisible,
 * which is cleared while the collider sits inside a lamp, feeds CtrlNoiseAlpha. Subclasses call
 * these helpers, CtrlVisibleWithLamp and CtrlSelfTalk from their Update, or use the Ctrl walk
 * helpers. Self talk starts through GameScene.TryStartTalk and is held in mSelfTalkCurrent, so
 * disappearing can cut it off.
 */
using KuuLibrary;
using UnityEngine;
using UniRx.Async;
using DG.Tweening;
using Kuu.Core.NovelEngine;


[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(SpriteRenderer))]
public abstract class GhostBase : GateBase,ITalkHost,IUseStartDemo,ICharacterActor,IRiddle
{
    [SerializeField,Me]
    private Collider2D mCollider;

    [SerializeField,Me] private SpriteRenderer mSprite;

    [SerializeField, Me] protected Animator mAnim;
    /// <summary>
    /// Set in InitCache. It is true only when layer 0 of the animator has both WalkL and WalkR
    /// states, and then walking picks a directional clip instead of flipping the scale.
    /// </summary>
    [SerializeField] private bool mIsWalkAnimLeftRight;

    public SceneDemo mClearDemo;
    [RestrictAttribute(typeof(ISwitch))]
    public CacheBehaviour mOpenGate;
    protected ISwitch OpenGate => mOpenGate as ISwitch; 
    // 探しモノナビィテンプレートのクリアフラグにあたる文字列
    [EnumString(typeof(StageProgress))]
    public string mClearedProgress;
    // クリアしたときに進める幽霊の進行度
    public int mClearedGhostProgress = 1;
    // 見つけたときのナビィの調子を進めるフラグ
    public int mFindGhostProgress = 0;
    // 探しモノナビィテンプレートの図鑑情報を別に登録する場合
    public CollectGhostInfo mCollectGhostInfo;
    /// <summary>
    /// When true, Clear opens the gate first and plays mClearDemo after it. When false, the demo
    /// plays first.
    /// </summary>
    public bool mIsSwapDemoGate;

    /// <summary>
    /// Balloon views follow GetTalkRoot every frame in TalkCtrl.Update.
    /// </summary>
    public virtual NovelViewType ViewType => NovelViewType.Balloon;

    
    
    // 死んだときの音
    protected virtual SeList ClearSe => SeList.rokuro1;
    
    // 死のエフェクト再生するかどうか
    protected virtual bool NeedClearEffect()
    {
        return true;
    }

    protected bool mIsCleared;
    // 表示されているか
    protected bool mVisible = true;
    // 存在しているか
    protected bool mIsExist = true;
    // 透明度
    private float mAlpha = 1f;
    private float mNoiseAlpha = 1f;
    // 再生中の自分の会話
    private NovelEngine mSelfTalkCurrent = null;
    /// <summary>
    /// Stays negative until the first self talk, and IsSoonFromLastTalk treats a negative value as
    /// no previous talk.
    /// </summary>
    private float mLastSelfTalkTime = -1f;
    private bool mIsWalkingAnim;
    private float mWalkingAnimTime;
    private Material mSelfMaterial;
    /// <summary>
    /// Seconds that must pass after the last recorded self-talk time before another self talk may
    /// start.
    /// </summary>
    private const float cSelfTalkIntervalTime = 0.8f;

    public override bool InitCache()
    {
        base.InitCache();
        if (mAnim)
        {
            mIsWalkAnimLeftRight = mAnim.HasState(0,Animator.StringToHash("WalkL")) && mAnim.HasState(0,Animator.StringToHash("WalkR"));
        }

        // 開閉フラグ管理オブジェクトはキャッシュの時点で登録しておく
        if (mOpenGate != null)
        {
            SwitchAnd.TryRegisterFrom(mOpenGate as ISwitch,this);
        }
        return true;
    }

    public virtual void Init()
    {
        // クリア済みなら隠す
        if (TryHideIfCleared())
        {
            // A cleared ghost skips the material copy and the anim skin setup below.
            return;
        }

        // カスタムマテリアルの生成 元のマテリアルの参照をかえないようにこれを使う
        mSelfMaterial = new Material(mSprite.material);
        mSprite.material = mSelfMaterial;
        // Sets the default Idle and Walk clip names and starts the Idle clip.
        ClearAnimSkin();
    }

    protected bool TryHideIfCleared()
    {
        // A recorded clear progress means this ghost was cleared earlier. It is marked cleared and
        // absent, and its alpha is set at once, with no fade.
        if (SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearedProgress))
        {
            mIsCleared = true;
            mIsExist = false;
            ResetAlpha();
            return true;
        }
        return false;
    }

    public bool IsCleared()
    {
        return mIsCleared;
    }

    protected bool CtrlAlpha()
    {
        return GhostUtil.CtrlAlpha(ref mSprite,ref mAlpha,mIsExist);
    }

    /**
     * 存在フラグを無視して強制的に透明度を通常値に戻す
     */
    protected void ResetAlpha()
    {
        GhostUtil.ResetAlpha(ref mSprite,ref mAlpha,mIsExist);
    }

    protected bool CtrlNoiseAlpha()
    {
        return GhostUtil.CtrlNoiseAlpha(ref mSprite,ref mNoiseAlpha,mVisible);
    }

    protected void ResetNoiseAlpha()
    {
        GhostUtil.ResetNoiseAlpha(ref mSprite,ref mNoiseAlpha,mVisible);
    }

    protected bool IsCanAction()
    {
        // All three checks must pass: the scene is playable, the ghost is present and not cleared,
        // and no lamp is hiding it.
        if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            return false;
        }

        if (!IsExistAndNotCleared())
        {
            return false;
        }

        if (!IsVisible())
        {
            return false;
        }

        return true;
    }

    protected bool IsExistAndNotCleared()
    {
        if (!mIsExist)
        {
            return false;
        }

        if (IsCleared())
        {
            return false;
        }

        return true;
    }

    public virtual async UniTask Clear()
    {
        // Enters demo mode with this ghost passed in before any clear steps run. EndDemo further
        // down releases it.
        await SingletonMonoBehaviour<GameScene>.Instance.StartDemo(this);

        // Without mIsSwapDemoGate the clear demo plays before the gate opens. The block after the
        // gate covers the swapped order.
        if (!mIsSwapDemoGate && mClearDemo != null)
        {
            await mClearDemo.StartDemo();
        }
        if(OpenGate != null)
        {
            await OpenGate.ActivateAsync();
        }
        if (mIsSwapDemoGate && mClearDemo != null)
        {
            await mClearDemo.StartDemo();
        }

        // Marking the ghost cleared before Disappear makes IsExistAndNotCleared and IsCanAction
        // false from here on, so Update stops lamp and talk control.
        mIsCleared = true;
        // この幽霊の挙動を止める
        Disappear();
        // どの幽霊かによらず一定の探しモノ攻略を試みる
        TryProgressThisGhost(mClearedGhostProgress);

        // GhostClearByNear returns SeList._none here, so it plays no sound.
        if (NeedClearEffect() && ClearSe!=SeList._none)
        {
            AudioManager.gi().Play2dSe(ClearSe);
        }

        await StartClearAction();
        await SingletonMonoBehaviour<GameScene>.Instance.EndDemo(this);
        // カメラをプレイヤー追従に戻す
        SingletonBehaviourInScene<MainCamera>.gi().poser.StartFollow2d(Player.Instance);
        await SingletonBehaviourInScene<MainCamera>.gi().poser.WaitForStable();
        SingletonBehaviourInScene<MainCamera>.gi().poser.ClearTempCamera();

        // Stage progress is recorded last, and only for a valid progress name. TryHideIfCleared
        // reads it in a later Init to keep the ghost hidden.
        if (StageInfo.IsValidProgress(mClearedProgress))
        {
            SingletonMonoBehaviour<GameScene>.Instance.ClearProgress(mClearedProgress);
        }
    }

    protected void Show()
    {
        mVisible = true;
    }

    protected virtual void Hide()
    {
        // Subclasses may override this. CtrlVisibleWithLamp calls it when the ghost enters lamp
        // light.
        mVisible = false;
    }

    protected void Disappear()
    {
        mIsExist = false;
        // Any running self talk is ended without being awaited. DisappearTs is the version that
        // waits.
        if (mSelfTalkCurrent != null)
        {
            mSelfTalkCurrent.SuspendEnd().Forget();
            mSelfTalkCurrent = null;
        }
    }

    /**
     * 透明になるのと会話の強制終了を完了するまで待つ
     */
    protected async UniTask DisappearTs()
    {
        mIsExist = false;
        // 透明化と会話の終了をまとめて待つ
        var tweenWait = UniTask.WaitWhile(() => CtrlAlpha());
        var novelWait = UniTask.CompletedTask;
        if (mSelfTalkCurrent != null)
        {
            novelWait = mSelfTalkCurrent.SuspendEnd();
        }

        // Task.WaitAll yields until both the talk suspension and the fade have ended.
        await Task.WaitAll(novelWait, tweenWait);
        mSelfTalkCurrent = null;
    }
    
    protected async UniTask AppearTs()
    {
        // Turns the GameObject back on if it was switched off, for example by ClearWithOther.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        mIsExist = true;
        // 透明度の変化が終わるまで待つ
        var tweenWait = UniTask.WaitWhile(() => CtrlAlpha());
        await Task.WaitAll(tweenWait);
    }
    
    protected void Appear()
    {
        mIsExist = true;
    }

    public virtual Vector3 GetTalkRoot()
    {
        return GetTalkRootImpl();
    }


    protected virtual Vector3 GetTalkRootImpl()
    {
        // Talk balloons anchor 75 units above the ghost. For example, a ghost at (100, 20, 0)
        // gives (100, 95, 0).
        return transform.position + 75 * Vector3.up;
    }

    protected void CtrlVisibleWithLamp()
    {
        // Entering lamp light hides the ghost and leaving it shows the ghost again. Hide and Show
        // run only when the state changes, not on every frame.
        bool isInLamp = LampUtil.CalcIsInLamp(mCollider);
        if (isInLamp && mVisible)
        {
            Hide();
        }

        if (!isInLamp && !mVisible)
        {
            Show();
        }
    }

    protected bool IsVisible()
    {
        return mVisible;
    }

    public override bool IsOpen()
    {
        // As a gate, the ghost counts as open while it exists.
        return mIsExist;
    }

    public override async UniTask Open()
    {
        mIsExist = true;
        Show();
        await UniTask.WaitWhile(() => CtrlAlpha());
    }

    public override async UniTask Close()
    {
        Disappear();
        await UniTask.WaitWhile(() => CtrlAlpha());
    }

    public override void OpenNoReaction()
    {
        // A cleared ghost never comes back through this path. The alpha jumps straight to its
        // value without fading.
        if (mIsCleared)
        {
            return;
        }
        mIsExist = true;
        ResetAlpha();
    }

    public override void CloseNoReaction()
    {
        mIsExist = false;
        ResetAlpha();
    }

    public async UniTask ClearWithOther()
    {
        // 他の幽霊と一緒にクリアされる
        // 自身の状態を変更
        mIsCleared = true;
        Disappear();
        // A ghost that is inactive in the hierarchy can't play the clear effect, so its sprite and
        // GameObject are simply turned off.
        if (gameObject.activeInHierarchy)
        {
            await StartClearAction();
        }
        else
        {
            mSprite.enabled = false;
            gameObject.SetActive(false);
        }
    }
    public Object GetContext()
    {
        return this;
    }

    protected void CtrlSelfTalk()
    {
        // 自分が再生中なら
        if (mSelfTalkCurrent != null)
        {
            // The time is refreshed on every frame the talk is held, so the cooldown counts from
            // the talk's last frame rather than its start.
            mLastSelfTalkTime = TimeManager.gi().GetTime();
            // イベントが終了しているなら
            if (mSelfTalkCurrent.IsEnd())
            {
                mSelfTalkCurrent = null;
            }
        }
        else
        {
            // These checks match IsCanAction, so a talk only starts for a ghost that is present,
            // not cleared and not hidden by a lamp, in a playable scene.
            if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
            {
                return;
            }
            if (!mIsExist)
            {
                return;
            }
            if (mIsCleared)
            {
                return;
            }
            if (!mVisible)
            {
                return;
            }
            TryStartSelfTalk();
        }
    }

    protected bool IsSoonFromLastTalk()
    {
        // Example: if the last talk was recorded at 10.0, new self talk stays blocked while
        // KuuTime.Time is below 10.8.
        return mLastSelfTalkTime > 0 && KuuTime.Time < mLastSelfTalkTime + cSelfTalkIntervalTime;
    }
    /**
     * すでにストーリーが進行中なら強制終了する
     */
    protected void StopSelfTalkForce()
    {
        if (mSelfTalkCurrent)
        {
            // 終了させる
            mSelfTalkCurrent.SuspendEnd().Forget();
            mSelfTalkCurrent = null;
        }
    }
    /**
    * 独り言の開始を試みる: 継承先で実装する
    */
    protected virtual void TryStartSelfTalk()
    {
    }
    
    /**
     * 指定したスクリプトで会話を始め、開始できたらTrueを返す
     */
    protected bool StartTalk(TextAsset talk_scr)
    {
        // GameScene.TryStartTalk returns null when a talk can't start. TryFindThisGhost runs
        // either way and reports mFindGhostProgress for this ghost.
        mSelfTalkCurrent = SingletonMonoBehaviour<GameScene>.Instance.TryStartTalk(this, talk_scr);
        TryFindThisGhost();
        return mSelfTalkCurrent != null;
    }
    /**
     * 独り言を順番に再生し、開始できたら次へ進めてTrueを返す
     */
    protected bool TryStartSelfTalkAndGoNext(TextAsset[] self_talks,ref int self_talk_idx)
    {
        if (self_talks == null || self_talks.Length == 0)
        {
            return false;
        }

        if (StartTalk(self_talks[self_talk_idx]))
        {
            // The index moves on only when the talk starts, and it wraps around. With three talks,
            // index 2 becomes Mod(3, 3) = 0.
            self_talk_idx = KuuMath.Mod(self_talk_idx+1,self_talks.Length);
            return true;
        }
        return false;
    }

    protected void TryFindThisGhost()
    {
        SingletonMonoBehaviour<GameScene>.Instance.TryProgressGhost(GetCollectGhostId(),mFindGhostProgress);
    }
    public void TryProgressThisGhost(int progress)
    {
        SingletonMonoBehaviour<GameScene>.Instance.TryProgressGhost(GetCollectGhostId(),progress);
    }
    private string GetCollectGhostId()
    {
        // The collection ID falls back to the GameObject name when no mCollectGhostInfo is set, so
        // renaming the object changes the ID.
        if (mCollectGhostInfo != null)
        {
            return mCollectGhostInfo.Id;
        }

        return gameObject.name;
    }

    protected bool IsCurrentSelfTalking()
    {
        return mSelfTalkCurrent != null;
    }
    
    // キャラクターアクタのアニメーション処理
    void ICharacterActor.PlayActionIdle()
    {
        mIsWalkingAnim = false;
        mWalkingAnimTime = 0;
        mAnim.Play(mIdleAnim);
    }
    void ICharacterActor.PlayActionWalk(float signed_speed)
    {
        // The walking timer restarts only when walking begins from idle, so UpdateWalk's footstep
        // timing carries on across direction changes.
        if (!mIsWalkingAnim)
        {
            mWalkingAnimTime = 0;
            mIsWalkingAnim = true;
        }

        if (mIsWalkAnimLeftRight)
        {
            mAnim.Play(signed_speed > 0 ? mWalkRAnim : mWalkLAnim);
        }
        else
        {
            mAnim.Play(mWalkAnim);
            // Without directional clips the sprite is flipped instead. A negative speed keeps
            // scale 1, and a positive speed mirrors x, which matches the convention LookDir uses.
            transform.localScale = signed_speed < 0 ? Vector3.one : new Vector3(-1,1,1);
        }
    }
    void ICharacterActor.LookDir(bool is_right)
    {
        if (is_right)
        {
            transform.localScale = new Vector3(-1,1,1);
        }
        else
        {
            transform.localScale = Vector3.one;
        }
    }
    void ICharacterActor.UpdateWalk(float apply_x)
    {
        // Footstep effects appear only while a lamp hides the ghost, and they are timed by the
        // accumulated walking time.
        if (KuuTime.IsIntervalByDt(mWalkingAnimTime) && !IsVisible())
        {
            EffectManager.gi().Shot(EffectList.FootStep, transform.position);
        }

        KuuTrans.x(transform,apply_x);
        mWalkingAnimTime += KuuTime.Dt;
    }
    void ICharacterActor.UpdateStair(Vector3 apply_pos)
    {
        transform.position = apply_pos;
    }
    async UniTask ICharacterActor.PlayAnim(string anim, bool wait_end)
    {
        mAnim.Play(anim);
        // 1フレーム待たないとリードタイムが遅れて動いてないアニメーションの終了を待ってしまう
        await UniTask.Yield();
        // ループアニメーションが再生されているときに待つとアニメーション終了がなくなり、タスクが終わらない
        if (wait_end && KuuAnim.IsPlayOneTime(mAnim))
        {
            await KuuAnim.WaitOneTime(mAnim);
        }
    }

    async UniTask ICharacterActor.DisappearAsync()
    {
        await DisappearTs();
    }
    async UniTask ICharacterActor.AppearAsync()
    {
        await AppearTs();
    }
    
    /// <summary>
    /// Current clip names, filled by ClearAnimSkin during Init or by ChangeAnimSkin.
    /// </summary>
    private string mIdleAnim;
    private string mWalkAnim;
    private string mWalkRAnim;
    private string mWalkLAnim;
    
    public void ChangeAnimSkin(string suffix_name)
    {
        // Each clip name is the base name plus the suffix. For example, suffix "_B" gives Idle_B,
        // Walk_B, WalkL_B and WalkR_B, and Idle_B starts at once.
        mIdleAnim = "Idle"+suffix_name;
        mWalkAnim = "Walk"+suffix_name;
        mWalkLAnim = "WalkL"+suffix_name;
        mWalkRAnim = "WalkR"+suffix_name;
        ((ICharacterActor)this).PlayActionIdle();
    }
    public void ClearAnimSkin()
    {
        mIdleAnim = "Idle";
        mWalkAnim = "Walk";
        mWalkRAnim="WalkR";
        mWalkLAnim="WalkL";
        ((ICharacterActor)this).PlayActionIdle();
    }
    /*
     * 単に動きに合わせてアニメを再生する関数
     */
    public void CtrlAnimWalk(float spd)
    {
        var actor = ((ICharacterActor)this);

        // Any nonzero speed counts as walking, and exactly 0 switches to idle.
        if (spd != 0)
        {
            actor.PlayActionWalk(spd);
        }
        else
        {
            actor.PlayActionIdle();
        }
    }
    /**
     * その場で待機する: 何かのMonoBehaviourのUpdate関数の中などで呼出すこと
     */
    protected void CtrlIdle()
    {
        CtrlNoiseAlpha();
        CtrlAlpha();
        CtrlVisibleWithLamp();
        CtrlAnimWalk(0);
    }
    /**
     * ベクトルで指定位置へ歩く: 何かのMonoBehaviourのUpdate関数の中などで呼出すこと
     */
    protected void CtrlWalkToPosVec(Transform anchor)
    {
        CtrlNoiseAlpha();
        CtrlAlpha();
        CtrlVisibleWithLamp();
        // CtrlWalkToTargetVec moves the ghost toward the anchor, and only the x part of the result
        // drives the clip and facing.
        var walkVec = ActorUtil.CtrlWalkToTargetVec(this,anchor.position);
        CtrlAnimWalk(walkVec.x);
    }
    
    /**
     * アンカーのX座標へ歩く: 何かのMonoBehaviourのUpdate関数の中などで呼出すこと
     */
    protected void CtrlWalkToPos(Transform anchor)
    {
        CtrlWalkToPos(anchor.position.x);
    }
    /**
     * 指定X座標へ歩く: 何かのMonoBehaviourのUpdate関数の中などで呼出すこと
     */
    protected void CtrlWalkToPos(float walk_to_x)
    {
        CtrlVisibleWithLamp();
        CtrlNoiseAlpha();
        CtrlAlpha();
        var walkVec = ActorUtil.CtrlWalkToTarget(this,walk_to_x);
        CtrlAnimWalk(walkVec);
    }
    protected void CtrlClimbToPos(float climb_to_y)
    {
        CtrlVisibleWithLamp();
        CtrlNoiseAlpha();
        CtrlAlpha();
        ActorUtil.CtrlClimbToTarget(this,climb_to_y);
    }

    protected bool IsReachToAnchorVec(Transform anchor)
    {
        return KuuVec.IsNear(transform.position,anchor.position);
    }

    protected bool IsReachToPos(Vector3 position)
    {
        return KuuVec.IsNearX(transform.position, position);
    }

    protected bool IsReachToAnchorX(Transform anchor)
    {
        return KuuVec.IsNearX(transform.position,anchor.position);
    }
    protected bool IsReachToAnchorY(Transform anchor)
    {
        return KuuVec.IsNearY(transform.position,anchor.position);
    }

    /**
     * アンカーがエリア移動用のオブジェクトかどうか
     */
    protected bool IsAnchorAreaChange(Transform anchor)
    {
        return anchor.GetComponent<IAreaOutObj>() != null;
    }
    
    /**
     * 一度消えてからアンカーのエリアへ移動し、移動先の情報を戻す
     */
    protected async UniTask<AreaInInfo> TaskAreaChange(Transform anchor, Vector3 area_in_offset)
    {
        // まず消える
        await DisappearTs();
        // The fade back in is not awaited. Setting mIsExist lets later CtrlAlpha calls bring the
        // ghost back in the new area.
        var info = ActorUtil.ChangeAreaByAnchor(transform, anchor, area_in_offset);
        // 移動したら再び存在させる
        mIsExist = true;
        return info;
    }

    public virtual void OnTriggerEnterPlayer()
    {
    }

    /**
     * クリア時の演出を再生する
     */
    protected virtual async UniTask StartClearAction()
    {
        // 行動を止める
        enabled = false;
        // Disabling the component stops Update, so no fading, lamp checks or self talk run during
        // or after the effect.
        if (NeedClearEffect())
        {
            // クリアアニメーションを再生する
            mSprite.enabled = false;
            // The effect is parented to the ghost and copies its current sprite, so it plays where
            // the ghost is and looks like it. The effect is deactivated, not destroyed, when its
            // one-shot animation ends.
            var effect = Object.Instantiate(GlobalReference.gi().mGhostClearPrefab, transform);
            effect.GetComponent<SpriteRenderer>().sprite = mSprite.sprite;
            // 1フレーム待たないとリードタイムが遅れて動いてないアニメーションの終了を待ってしまう
            await UniTask.Yield();
            await KuuAnim.WaitOneTime(effect.GetComponent<Animator>());
            effect.SetActive(false);
            return;
        }
        
        mSprite.enabled = false;
    }
    public async UniTask Vanish()
    {
        // スプライトを非表示にする
        mSprite.enabled = false;
        // Plays the same effect as StartClearAction, but the component stays enabled and
        // NeedClearEffect is not checked.
        var effect = Object.Instantiate(GlobalReference.gi().mGhostClearPrefab, transform);
        effect.GetComponent<SpriteRenderer>().sprite = mSprite.sprite;
        // 1フレーム待たないとリードタイムが遅れて動いてないアニメーションの終了を待ってしまう
        await UniTask.Yield();
        await KuuAnim.WaitOneTime(effect.GetComponent<Animator>());
        effect.SetActive(false);
    }
}
