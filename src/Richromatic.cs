/*
 * Shows three lamps as a 3-bit mask, with red as the high bit and blue as the low bit. Each Toggle
 * steps the mask through 1 to 7 and applies it, skipping 0 so at least one lamp stays lit.
 */
using constant;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class Richromatic : CacheBehaviour, IToggleSwitch
{
    [SerializeField, Child("LampRichromaticRed", isGet = true)] Lamp mLampRed;
    [SerializeField, Child("LampRichromaticGreen", isGet = true)] Lamp mLampGreen;
    [SerializeField, Child("LampRichromaticBlue", isGet = true)] Lamp mLampBlue;

    private void Awake()
    {
        ApplyLamp();
    }

    private void ApplyLamp()
    {
        mLampRed.ChangeBright((mLampToggleMask & (1 << 2)) != 0);
        mLampGreen.ChangeBright((mLampToggleMask & (1 << 1)) != 0);
        mLampBlue.ChangeBright((mLampToggleMask & (1 << 0)) != 0);
    }

    //ON/OFF点灯のトグルを１～７までサイクルするための管理変数
    //最初は赤と青を点けたいから5からスタート
    int mLampToggleMask = (1 << 0) | (1 << 2);  //101



    public void Toggle()
    {
        //１～７までトグルさせたい
        //０は飛ばす
        mLampToggleMask = SoldanexMath.Mod(mLampToggleMask + 1, 1 << 3);
        if (mLampToggleMask == 0)
        {
            mLampToggleMask++;
        }

        ApplyLamp();
    }
}
