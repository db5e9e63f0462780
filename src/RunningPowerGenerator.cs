/*
 * Turns a fan whose angular velocity chases cRotVelMax times mSpeed. It gains 240 degrees per
 * second while below that target, always loses 100 per second, and stays clamped to 0 to 2160. The
 * angle drives the fan sprite, and the velocity rate sets the sound pitch and volume.
 */
using UnityEngine;

public class RunningPowerGenerator : SimplePowerGenerator
{
    [SerializeField, Child("RunningPowerGenerator_fan", isGet = true)] RotateSprite mFan;
    [SerializeField, Child("RunningPowerGenerator_fan", isGet = true)] AudioSource mFanSe;

    float mAngle;
    float mAngVel;

    const float cRotVelMax = 2160;
    const float cAngVelAccel = 240;
    const float cAngVelGravity = 100;

    const float cPitchMin = 0.1f;
    const float cPitchMax = 1;
    const float cVolumeMax = 0.5f;

    void Update()
    {
        mFan.mAngle = mAngle;

        float free_rate = mAngVel / cRotVelMax;
        mFanSe.pitch = Mathf.Lerp(cPitchMin, cPitchMax, free_rate);
        mFanSe.volume = Mathf.Lerp(0, cVolumeMax, free_rate);

        // The sound plays while the fan turns and stops when it stands still.
        if (!mFanSe.isPlaying && mAngVel > 0)
        {
            mFanSe.Play();
        }
        else if(mFanSe.isPlaying && mAngVel <= 0)
        {
            mFanSe.Stop();
        }

        // The net gain below target is 140 per second, so mSpeed 0.5 targets 1080 and takes about
        // 7.7 s from rest. Above target the fan only loses speed.
        if (cRotVelMax * mSpeed > mAngVel)
        {
            mAngVel += cAngVelAccel * SoldanexTime.Dt;
        }

        mAngVel = Mathf.Clamp(mAngVel - cAngVelGravity * SoldanexTime.Dt, 0, cRotVelMax);

        mAngle += mAngVel * SoldanexTime.Dt;
    }
}
