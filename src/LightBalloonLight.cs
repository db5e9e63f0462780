/*
 * Moves a light between two modes. Attached under mHostAnchor, its visibility copies the host's
 * alpha control. Flying, it is reparented to the current stage area and rises until it has faded
 * out and mFlyEndTime has passed, then snaps back and reappears. The owner must call MyUpdate each
 * frame with the host's alpha control.
 */
using UnityEngine;

using UniRx.Async;

using ObjectActionSystem;

public class LightBalloonLight : CacheBehaviour
{
    [SerializeField] [Parent(isSetInInspector = true)] private Transform mHostAnchor = null;
    [SerializeField] [Me(isSetInInspector = true)] private GhostObjAlphaCtrl mAlphaCtrl = null;

    private float mVelocity;

    public AnimationCurve mFlyVelocityCurve;
    public float mFlyMaxSpeed;
    public float mFlyEndSpeedTime;
    private float mFlyTime;
    public float mFlyDisappearStartTime;
    public float mFlyEndTime;

    private bool mIsFlying;

    public void MyUpdate(GhostObjAlphaCtrl host_alpha_ctrl)
    {
        if (mIsFlying)
        {
            // Speed follows the curve over normalized time: at half of mFlyEndSpeedTime the curve
            // is sampled at 0.5, and from mFlyEndSpeedTime on it holds the curve's end value.
            var velocity = mFlyMaxSpeed * mFlyVelocityCurve.Evaluate(Mathf.Clamp01(mFlyTime / mFlyEndSpeedTime));
            transform.position += Vector3.up * velocity * KuuTime.Dt;

            // Checks whether mFlyDisappearStartTime falls inside this frame's time step, so
            // Disappear fires in one frame only.
            if (KuuTime.IsJustTime(mFlyTime, mFlyTime + KuuTime.Dt, mFlyDisappearStartTime))
            {
                mAlphaCtrl.Disappear();
            }

            mFlyTime += KuuTime.Dt;
        }
        else
        {
            mAlphaCtrl.SyncVisibleExist(host_alpha_ctrl.IsVisible(), host_alpha_ctrl.IsExist());
        }

        mAlphaCtrl.UpdateAlphaBoth();

        if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            if (mIsFlying && mAlphaCtrl.IsEndDisappear() && mFlyTime >= mFlyEndTime)
            {
                EndFly();
            }
        }
    }

    public void Reset()
    {
        mAlphaCtrl.Reset();

        transform.parent = mHostAnchor;
        KuuTrans.LocalAllIdentity(transform);

        mIsFlying = false;
    }

    public void StartFly()
    {
        transform.parent = SingletonMonoBehaviour<GameScene>.Instance.CurrentStageArea.transform;

        mVelocity = 0f;
        mFlyTime = 0f;

        AudioManager.gi().Play3dSe(SeList.gather, transform.position, 0.3f, 1f);

        mIsFlying = true;
    }

    void EndFly()
    {
        transform.parent = mHostAnchor;
        KuuTrans.LocalAllIdentity(transform);
        mAlphaCtrl.Appear();

        mIsFlying = false;
    }

    public bool IsNoFlyStable()
    {
        return !mIsFlying && mAlphaCtrl.IsEndAppear();
    }
}
