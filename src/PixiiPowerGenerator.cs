/*
 * Renders a generator from its speed each frame. Emission brightness, sound pitch and volume
 * follow mSpeed over cSpeedMax, the sound starts or stops depending on whether that rate is above
 * zero, and the magnet sprite turns in proportion to speed.
 */
using UnityEngine;

public class PixiiPowerGenerator : SimplePowerGenerator
{
    const float cPitchMin = 0.8f;
    const float cPitchMax = 1;
    const float cVolumeMax = 0.3f;
    const float cMagnetAngVel = 4320;


    [SerializeField, Child("PixiiPowerGenerator_e", isGet = true)] SpriteRenderer mEmission;
    [SerializeField, Child("Se", isGet = true)] AudioSource mSe;
    [SerializeField, Child("PixiiPowerGenerator_magnet", isGet = true )] RotateSprite mMagnet;

    void Update()
    {
        mEmission.color = Color.white * Mathf.Clamp01(mSpeed / cSpeedMax);

        // Mathf.Lerp clamps this rate, so pitch and volume top out at mSpeed 0.8; at 0.4 the pitch
        // is 0.9 and the volume 0.15.
        float free_rate = mSpeed / cSpeedMax;
        mSe.pitch = Mathf.Lerp(cPitchMin, cPitchMax, free_rate);
        mSe.volume = Mathf.Lerp(0, cVolumeMax, free_rate);

        if (!mSe.isPlaying && free_rate > 0)
        {
            mSe.Play();
        }
        else if (mSe.isPlaying && free_rate <= 0)
        {
            mSe.Stop();
        }

        mMagnet.mAngle += mSpeed * cMagnetAngVel * SoldanexTime.Dt;
    }
}
