/*
 * Camera shake for a moving train: elapsed time is scaled by the speed rate and wrapped by mLap.
 * During two windows of length mWaveSpan starting at mWave0Time and mWave1Time, both the camera
 * position and a registered train-back transform are raised by mAmp. A rumble sound is checked for
 * at each window's midpoint. Registering or clearing the train back first restores the old
 * transform's original local y.
 */
using UnityEngine;

public class TrainCameraQuake : CacheBehaviour, ICameraQuake
{
    private float mTime;
    private float mSpeedRate = 1;

    public float mAmp;
    public float mLap;
    public float mWave0Time;
    public float mWave1Time;
    public float mWaveSpan;
    private Transform mTrainBackHolder;
    private float mTrainBackLocalYOrigin;

    bool ICameraQuake.CtrlQuake( ref Vector3 true_pos )
    {
        float dt = mSpeedRate * KuuTime.Dt;
        // Returning before time advances freezes the phase, so motion resumes from the same point
        // when the rate rises again.
        if(mSpeedRate<=0)
        {
            // 停車したら、ゆれない
            return false;
        }

        if(KuuTime.IsJustTime(mTime, mTime + dt, mWave0Time + mWaveSpan * 0.5f))
        {
            AudioManager.gi().Play2dSe(SeList.RUMBLE_STRIP_0, 0.1f, 1f);
        }
        else if (KuuTime.IsJustTime(mTime, mTime + dt, mWave1Time + mWaveSpan * 0.5f))
        {
            AudioManager.gi().Play2dSe(SeList.RUMBLE_STRIP_1, 0.1f, 1f);
        }

        if ( mTime >= mWave0Time && mTime < mWave0Time + mWaveSpan )
        {
            true_pos += Vector3.up * mAmp;
            KuuTrans.localY( mTrainBackHolder, mTrainBackLocalYOrigin + mAmp );
        }
        else if ( mTime >= mWave1Time && mTime < mWave1Time + mWaveSpan )
        {
            true_pos += Vector3.up * mAmp;
            KuuTrans.localY( mTrainBackHolder, mTrainBackLocalYOrigin + mAmp );
        }
        else
        {
            KuuTrans.localY( mTrainBackHolder, mTrainBackLocalYOrigin );
        }

        mTime += dt;
        mTime = KuuMath.Mod( mTime, mLap );

        // Always returns false, whether or not a wave window is active.
        return false;
    }
    public void SetSpeedRate(float rate)
    {
        mSpeedRate = rate;
    }

    //--------
    // back 持ち回り編

    public void RegisterTrainBack( Transform train_back )
    {
        // Puts the previous transform back at its stored y so a switch never leaves it offset.
        if( mTrainBackHolder )
        {
            KuuTrans.localY( mTrainBackHolder, mTrainBackLocalYOrigin );
        }

        mTrainBackHolder = train_back;
        mTrainBackLocalYOrigin = train_back.localPosition.y;
    }
    public void ClearTrainBack()
    {
        if( mTrainBackHolder )
        {
            KuuTrans.localY( mTrainBackHolder, mTrainBackLocalYOrigin );
        }

        mTrainBackHolder = null;
        mTrainBackLocalYOrigin = 0;
    }

}
