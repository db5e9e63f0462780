/*
 * Abstract base for generators: a subclass receives a speed through UpdateSpeed and reports
 * through IsGeneratorMax whether that speed is at its maximum, with mDisplay available to show the
 * power.
 */
using UnityEngine;

public abstract class GeneratorBase : CacheBehaviour
{
    [SerializeField, Child("ElectricPowerDisplay", isGet = true)]
    protected ElectricPowerDisplay mDisplay;

    public abstract void UpdateSpeed(float speed);

    /// <summary>
    /// 接続しているギミックが動くに足るスピードがあるか
    /// ギミックのスピードを微調整するために必要
    /// </summary>
    /// <returns></returns>
    public abstract bool IsGeneratorMax();
}
