/*
 * Train door that runs a boarding sequence. Touching it starts a demo, binds the player to a turn
 * animation, fades the player sprite out, slides the doors shut, sends the train off with the
 * camera looking at it, waits 15 seconds, then changes area to mLinkToCache and ends the demo. As
 * a gate, Open and Close slide the two door sprites apart or together by cDoorOpenDis in local
 * space over a 2-second animation, with sound. OpenNoReaction jumps the doors open without sound.
 * The door cannot be touched while the player holds a LightBalloon.
 */
using UniRx.Async;
using UnityEngine;
using Object = UnityEngine.Object;

public class EnterTrainDoor : TouchObjBase, IAreaInObj, IGate, IUseStartDemo {
    [Restrict(typeof(IAreaInObj))]
    public CacheBehaviour mLinkToCache;

    [SerializeField] [Child("TrainDoor_L", true)] SpriteRenderer mDoorLeft;
    [SerializeField] [Child("TrainDoor_R", true)] SpriteRenderer mDoorRight;

    public TrainPlatform mTrain;
    public float cDoorOpenDis = 43f;

    bool mIsOpen;

    //-------- query --------
    public override bool CanTouchWhenHold() {
        // Only a held LightBalloon blocks touching; holding anything else is allowed.
        if (Player.Instance.IsHoldAny() && Player.Instance.IsHoldObj<LightBalloon>()) {
            return false;
        }
        return true;
    }

    public override bool CanActionByUp() {
        return true;
    }

    //-------- initialize --------
    protected override void Awake() {
        base.Awake();
        needLamp = false;
    }

    //-------- query --------
    protected override LockOnType GetLockOnType() {
        return LockOnType.ArrowUp;
    }

    //-------- action fourth --------
    public override void DoTouchAction() {
        PlaySeTouch();
        // DoTouchAction returns immediately, while the boarding sequence continues asynchronously.
        EnterTrain().Forget();
    }

    //-------- async task --------
    async UniTask EnterTrain() {
        // Each step is awaited in order, so the doors close only after the player has faded out,
        // and the area changes only after the 15-second wait.
        await GameScene.Instance.StartDemo(this);

        await Player.Instance.StartBindWithOnetimeAnim(PlayerAction.turn);
        await Player.Instance.HideSpriteFade();
        await Close();

        mTrain.GoTrain();
        SingletonBehaviourInScene<MainCamera>.gi().poser.StartLookAtHere();
        await SoldanexTime.Wait(15f);

        await GameScene.Instance.PostChangeArea(mLinkToCache as IAreaInObj);

        await GameScene.Instance.EndDemo(this);
    }

    //-------- IAreaInObj --------
    public AreaInInfo GetAreaInInfo() {
        return new AreaInInfo() {
            mPosition = LitTrans.Position(transform),
            mStageArea = StageArea.FindInParent(this),
            mStageLayer = StageLayer.GetByLayer(gameObject.layer),
            mIsRight = true,
        };
    }

    //-------- method --------
    public IAreaInObj GetDestination() {
        return mLinkToCache as IAreaInObj;
    }

    public void OnAreaInCompolete() { }

    //-------- IGate --------
    public bool IsOpen() {
        return mIsOpen;
    }

    public async UniTask Open() {
        mIsOpen = true;
        AudioManager.gi().Play2dSe("train_openDoor", 1f, 1f);
        // Targets are relative to the current position, so each call moves the doors by
        // cDoorOpenDis again. With the default of 43, the left door ends 43 units left of where it
        // started and the right door 43 units right.
        Vector3 left_to = mDoorLeft.transform.localPosition + Vector3.right * -cDoorOpenDis;
        Vector3 left_from = mDoorLeft.transform.localPosition;
        Vector3 right_to = mDoorRight.transform.localPosition + Vector3.right * cDoorOpenDis;
        Vector3 right_from = mDoorRight.transform.localPosition;

        await Task.ForNrm(2f, (time_nrm) => {
            mDoorLeft.transform.localPosition = Vector3.Lerp(left_from, left_to, SoldanexMath.CalcIpLerp(0f, 1f, time_nrm, eIpType.Linear, 0f));
            mDoorRight.transform.localPosition = Vector3.Lerp(right_from, right_to, SoldanexMath.CalcIpLerp(0f, 1f, time_nrm, eIpType.Linear, 0f));
        });
    }

    public async UniTask Close() {
        mIsOpen = false;
        AudioManager.gi().Play2dSe("train_closeDoor", 1f, 1f);
        Vector3 left_to = mDoorLeft.transform.localPosition + Vector3.right * cDoorOpenDis;
        Vector3 left_from = mDoorLeft.transform.localPosition;
        Vector3 right_to = mDoorRight.transform.localPosition + Vector3.right * -cDoorOpenDis;
        Vector3 right_from = mDoorRight.transform.localPosition;

        await Task.ForNrm(2f, (time_nrm) => {
            mDoorLeft.transform.localPosition = Vector3.Lerp(left_from, left_to, SoldanexMath.CalcIpLerp(0f, 1f, time_nrm, eIpType.Linear, 0f));
            mDoorRight.transform.localPosition = Vector3.Lerp(right_from, right_to, SoldanexMath.CalcIpLerp(0f, 1f, time_nrm, eIpType.Linear, 0f));
        });
    }

    public void OpenNoReaction() {
        mIsOpen = true;
        mDoorLeft.transform.localPosition += Vector3.right * -cDoorOpenDis;
        mDoorRight.transform.localPosition += Vector3.right * cDoorOpenDis;
    }

    public void CloseNoReaction() {
        
    }

    public Object GetContext() {
        return this;
    }
}
