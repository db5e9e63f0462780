/*
 * Clears mGhost once every PhosphorescenceTwinkle found under this object is bright while the game
 * is playable. InitCache collects the twinkles, and Awake initializes each one before its first
 * Update.
 */
using UnityEngine;

using System.Linq;

using UniRx.Async;

using DG.Tweening;

public class PhosphorescenceScreen : CacheBehaviour, IUseStartDemo
{
    [SerializeField]
    private PhosphorescenceTwinkle[] mTwinkles;

    public LightSlide mLightSlide;
    public HoldableObject mBlackLight;
    public Ghost mGhost;

    public override bool InitCache()
    {
        base.InitCache();
        mTwinkles = KuuComp.FindAllInDescendants<PhosphorescenceTwinkle>(this);
        return true;
    }

    #region method
    private void Awake()
    {
        foreach (var twinkle in mTwinkles)
        {
            twinkle.Init();
        }
    }

    private void Update()
    {
        // The check repeats each frame for as long as IsCleared stays false.
        if (SingletonMonoBehaviour<GameScene>.Instance.IsPlayable() && !mGhost.IsCleared() && CalcIsAllTwincleBright())
        {
            Clear().Forget();
        }
    }

    /// <returns>しきい値を満たせばtrue</returns>
    private bool CalcIsAllTwincleBright()
    {
        // All returns true for an empty array, so a screen with no twinkles clears on its first
        // playable frame.
        return mTwinkles.All(x => x.IsBright());
    }

    /// <summary>
    /// すべての光を満たすと呼ばれる
    /// </summary>
    private async UniTask Clear()
    {
        await mGhost.Clear();
    }

    public Object GetContext()
    {
        return this;
    }
    #endregion
}
