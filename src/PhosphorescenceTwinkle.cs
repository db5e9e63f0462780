/*
 * Charges a glow timer while the collider box is in black light and drains it during play. The
 * emission is tinted by the charge, and the twinkle counts as bright above one second of charge.
 * Init must run first to capture the emission's full color.
 */
using UnityEngine;

using UniRx.Async;

public class PhosphorescenceTwinkle : CacheBehaviour
{
    [SerializeField] [Me(isSetInInspector = true)] private SpriteRenderer mEmission;
    [SerializeField] [Me(isSetInInspector = true)] private BoxCollider2D mCol;

    private Color mEmissionColor;
    private float mLightTime;

    private const float cLightTimePowerMax = 1f;
    private const float cLightTimeMax = cLightTimePowerMax * 3;

    public void Init()
    {
        mEmissionColor = mEmission.color;
    }

    private void Update()
    {
        if (LampUtil.CalcBoxIsInBlackLight(mCol.bounds.center, mCol.bounds.size))
        {
            // Charging adds 2 × Dt and play drains deltaTime, so under light while playable the
            // net gain is about 1 per second, up to the cap of 3.
            mLightTime = Mathf.Clamp(mLightTime + KuuTime.Dt * 2, 0f, cLightTimeMax);
        }
        if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable())
        {
            mLightTime -= Time.deltaTime;
            mLightTime = Mathf.Clamp(mLightTime, 0f, mLightTime);
        }


        ApplyBright();
    }

    public async UniTask BrightToMax()
    {
        for (int i = 0; i < 100000; ++i)	// 危険対策として無限ループ防止
        {
            var power_rate = SingletonMonoBehaviour<GameScene>.Instance.IsPlayable() ? 2 : 1;
            mLightTime = Mathf.Clamp(mLightTime + Time.deltaTime * power_rate, 0f, cLightTimeMax);            
            if (mLightTime >= cLightTimeMax)
            {
                break;
            }
            await UniTask.Yield(PlayerLoopTiming.Update);
        }
    }

    private void ApplyBright()
    {
        mEmission.color = Color.Lerp(Color.clear, mEmissionColor, Mathf.Clamp01(mLightTime / cLightTimePowerMax));
    }

    public bool IsBright()
    {
        // The color is already full at a charge of 1. From the cap of 3, the twinkle stays bright
        // for about 2 seconds after leaving the light.
        return mLightTime > cLightTimePowerMax;
    }
}
