/*
 * Plays a monologue and shows the action guide for the linked hole each time the player crosses
 * this object's x position, from the second crossing on, for as long as the hole has not been
 * used.
 */
using UnityEngine;

public class DepthHoleTutorial : CacheBehaviour{
    //-------- field --------
    [SerializeField] [Me(true)] DepthHole mDepthHole;

    bool mIsPlayerRight;
    int mThroughCount;
    int mUpdateCount;

    //-------- initialize --------
    void OnEnable() {
        mUpdateCount = 0;
    }

    //-------- start event --------
    void Update() {
        // On the first frame after enabling, the player's side is sampled as the baseline, so
        // enabling alone never counts as a crossing.
        if(mUpdateCount == 0){
            mIsPlayerRight = (Player.Instance.transform.position - transform.position).x >= 0f;
        }

        if(mDepthHole.IsUsedAreaOut() == false){
            bool is_player_righ = (Player.Instance.transform.position - transform.position).x >= 0f;
            if(is_player_righ != mIsPlayerRight){
                mIsPlayerRight = is_player_righ;
                ++mThroughCount;
                if(mThroughCount >= 2){
                    GameScene.Instance.Monologue.PlayTextByKeyIfIdle("Monologue/Seaside", "HowToDepthHole");
                    ActionGuideCtrl.gi().ShowGuide(mDepthHole, eActionTips.Enter);
                }
            }
        }
        ++mUpdateCount;
    }
}
