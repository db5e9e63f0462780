/*
 * Runs a short tutorial step as a state machine that the owner drives through MyUpdate.
 * JudgeStartState starts it once the save data records the trigger ghost as found. The async task
 * then binds the player, waits out any talk and a terminal animation, and moves to a waiting state
 * that shows a guide until the Collection button is pressed. The player stays bound in the end
 * state until TryEndBind releases them.
 */
using System;
using UnityEngine;
using UniRx.Async;

public class SceneStateTutorialCollection : SmBehaviour {
    public Vector3 mGuideOffsetPlayerCollection;
    public GhostBase mGhostTutorialTrigger;

    private void Awake() {
        this.Set(new SmExe(this.ExeIdle));
    }

    public void MyUpdate() {
        this.Update();
    }

    public bool JudgeStartState() {
        if(mGhostTutorialTrigger != null &&
            PlaySaveData.gi().IsFindGhost(mGhostTutorialTrigger.mCollectGhostInfo.name)) {
            // The task, not this method, moves the machine on to ExeWaitButton once the talk and
            // animation are over.
            this.SetTask(TaskStartState());
            return true;
        }
        return false;
    }

    public void TryEndBind() {
        // Acts only in the end state, so calling it early or a second time does nothing.
        if(this.IsState(new SmExe(this.ExeEndKeepBind))) {
            Player.Instance.PlayBindAction(PlayerAction.idle);
            Player.Instance.EndBind();
            this.Set(new SmExe(this.ExeIdle));
        }
    }

    public bool IsEnd() {
        return this.IsState(new SmExe(this.ExeEndKeepBind));
    }

    private void ExeIdle() {

    }
    
    private async UniTask TaskStartState() {
        Player.Instance.StartBind(true);
        Player.Instance.PlayBindAction(PlayerAction.idle);
        await UniTask.WaitWhile(() => { return GameScene.Instance.IsTalkPlaying(); });
        await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.useterminal); 
        this.Set(new SmExe(this.ExeWaitButton));
    }

    private void ExeWaitButton() {
        if(this.IsFirstStep()) {
            ActionGuideCtrl.gi().ShowGuide(Player.Instance, eActionTips.Collection, mGuideOffsetPlayerCollection, false);
        }

        if(MyInput.gi().GetButtonDown("Collection")) {
            ActionGuideCtrl.gi().HideGuide();
            this.Set(new SmExe(this.ExeEndKeepBind));
            return;
        }
    }

    private void ExeEndKeepBind() {

    }
}
