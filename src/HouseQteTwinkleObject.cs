/*
 * Lets a twinkle build up light time while a black light covers its collider. Once the time
 * reaches cLightTimePowerMax, it spawns a twinkle effect and latches bright. Light time decays
 * during play, and Init must run first to capture the emission color.
 */
using UnityEngine;

public class HouseQteTwinkleObject : CacheBehaviour
{
    [Me, SerializeField]
    private SpriteRenderer mEmission;
    [Me, SerializeField]
    private BoxCollider2D mCol;

    private Color mEmissionColor;
    private float mLightTime;
    private const float cLightTimePowerMax = 1.0f;
    private const float cLightTimeMax = 3.0f;
    
    private Effect mTwinkle;
    private bool mIsTwinkle;

    public void Init()
    {
        mEmissionColor = mEmission.color;
        mIsTwinkle = false;
    }

    private void OnDisable()
    {
        if (mTwinkle != null)
        {
            mTwinkle.Destroy();
            mTwinkle = null;
        }
    }
    
    private void Update()
    {
        if (!mIsTwinkle)
        {
            if (LampUtil.CalcBoxIsInBlackLight(mCol.bounds.center, mCol.bounds.size))
            {
                // The gain of 2 per second is capped at 3. During play the decay below takes 1 per
                // second, so the net gain is about 1 per second when KuuTime.Dt matches
                // Time.deltaTime, and brightening takes about a second of steady light.
                mLightTime = Mathf.Clamp(mLightTime + KuuTime.Dt * 2.0f, 0, cLightTimeMax);
            }

            if (GameScene.Instance.IsPlayable())
            {
                // 結局ゲーム中であれば減る
                mLightTime -= Time.deltaTime;
                // This only floors the value at 0; the upper bound is the value itself.
                mLightTime = Mathf.Clamp(mLightTime, 0, mLightTime);
            }

            // Once latched, Update does nothing more until Init resets the flag. The effect is
            // destroyed in OnDisable.
            if (mLightTime >= cLightTimePowerMax)
            {
                mTwinkle = EffectManager.gi().Shot(EffectList.Twinkle,
                    transform.position, transform);
                mIsTwinkle = true;
            }
        }
    }

    private void ApplyBright()
    {
        mEmission.color = Color.Lerp(Color.clear, mEmissionColor, Mathf.Clamp01(mLightTime / cLightTimePowerMax));
    }

    public bool IsBright()
    {
        return mIsTwinkle;
    }
}
