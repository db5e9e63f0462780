/*
 * A ghost that plays an optional starting animation when enabled and, each frame, uses GhostBase
 * to drive fading, lamp visibility and self talk. When the player is near and holding one of
 * mReactionItems, it plays the self talk at the same index and, if that talk starts, unlocks the
 * achievement named at that index. Otherwise it cycles through mSelfTalkDefalts.
 */
using KuuLibrary;
using UnityEngine;

public class Ghost : GhostBase, ICharacterActor
{
    public string mInitialAnim;
    public TextAsset[] mSelfTalkDefalts;
    public HoldableObject[] mReactionItems;
    public TextAsset[] mReactionSelfTalks;
    [EnumString(typeof(eAchievement))]
    public string[] mReactionAchievements;
    protected int mSelfTalkDefaultIdx;

    public override bool InitCache()
    {
        base.InitCache();
        return true;
    }

    public override void Init()
    {
        base.Init();
    }

    private void OnEnable()
    {
        if (mAnim && !string.IsNullOrEmpty(mInitialAnim))
        {
            mAnim.Play(mInitialAnim);
        }
    }

    protected virtual void Update()
    {
        CtrlNoiseAlpha(); // 先にかけて相手を透明状態からスタートさせる
        CtrlAlpha();

        // Fading runs even for a vanished or cleared ghost so its fade-out can finish, but lamp
        // and talk control stop here.
        if (!IsExistAndNotCleared())
        {
            return;
        }
        CtrlVisibleWithLamp();
        if (!IsCanAction())
        {
            return;
        }

        CtrlSelfTalk();
    }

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

        // The first held item in array order wins. The method returns even when that talk fails to
        // start, so no default talk is tried on that call.
        for (var i = 0; i < mReactionItems.Length; i++)
        {
            if (Player.Instance.IsHoldObj(mReactionItems[i]))
            {
                if (StartTalk(mReactionSelfTalks[i]))
                {
                    TryUnlockReactionAchievement(i);
                }
                return;
            }
        }
        
        TryStartSelfTalkAndGoNext(mSelfTalkDefalts,ref mSelfTalkDefaultIdx);
    }

    protected void TryUnlockReactionAchievement(int idx)
    {
        // Achievement names that are missing or fail to parse are skipped without effect.
        if (idx < mReactionAchievements.Length && KuuEnum.TryParse(out eAchievement achi, mReactionAchievements[idx]))
        {
            GlobalReference.gi().TryUnlockAchievement(achi);
        }
    }
}
