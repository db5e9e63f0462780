/*
 * Activates a linked ISwitch once the player has stayed inside a box around this object for five
 * seconds, and records mClearedProgress on the game scene. While the hold builds up, the emission
 * sprite blinks. Update does all the work each frame, and leaving the box resets the timer. Init
 * lights the emission at start if that progress was already cleared.
 */
using UnityEngine;

using UniRx.Async;

using System.Linq;
using UnityEngine.Assertions;

public class LandingHoldSwitch : CacheBehaviour, IUseStartDemo
{
    #region Variable

    [SerializeField] [Child("Emission", true)] private SpriteRenderer mEmission;

    [Restrict(typeof(ISwitch))]
    public CacheBehaviour mOpenGate;

    private float mLandingTime;

    [EnumString(typeof(StageProgress))]
    public string mClearedProgress = null;

    #endregion

    #region Property

    /// <summary>
    /// Returns null when mOpenGate is unset or does not implement ISwitch.
    /// </summary>
    private ISwitch OpenGate
    {
        get
        {
            if (mOpenGate == null) return null;
            return mOpenGate as ISwitch;
        }
    }

    #endregion

    #region IUseDemoStart interface

    public Object GetContext() { return this; }

    #endregion

    #region method

    private readonly Vector2 cNearCheckSize = new Vector2(20f, 100f);

    private bool CalcIsPlayerNear(Transform from)
    {
        var size = (Vector3)cNearCheckSize;
        return KuuVec.IsInBoxXy(Player.Instance.transform.position, from.transform.position, size);
    }

    public void Init()
    {
        if (SingletonMonoBehaviour<GameScene>.Instance.IsDoneProgress(mClearedProgress))
        {
            mEmission.gameObject.SetActive(true);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (!SingletonMonoBehaviour<GameScene>.Instance.IsPlayable()) return;	// Start演出にて、Playerを倒した状態でこのスイッチの傍まで連れていかれるとスイッチが起動していた。対策として導入

        if (OpenGate.IsActivated()) return;
        if (CalcIsPlayerNear(transform))
        {
            if (mLandingTime >= 5f)
            {
                mEmission.gameObject.SetActive(true);
                ActivateSwitch();
            }
            else
            {
                // The blink period halves after 2.5 s. At 0.3 s, 0.3 / 0.25 floors to 1, which is
                // odd, so the sprite is off; at 2.6 s, 2.6 / 0.125 floors to 20, which is even, so
                // it is on.
                var term = mLandingTime >= 2.5f ? 0.125f : 0.25f;
                if ((int)(mLandingTime / term) % 2 == 0)
                {
                    mEmission.gameObject.SetActive(true);
                }
                else
                {
                    mEmission.gameObject.SetActive(false);
                }
                mLandingTime += KuuTime.Dt;
            }
        }
        else
        {
            mEmission.gameObject.SetActive(false);
            mLandingTime = 0f;
        }
    }

    /// <summary>
    /// ActivateAsync is not awaited, so the progress is cleared and the timer reset in the same
    /// frame.
    /// </summary>
    private void ActivateSwitch()
    {
        OpenGate.ActivateAsync();
        SingletonMonoBehaviour<GameScene>.Instance.ClearProgress(mClearedProgress);

        mLandingTime = 0f;
    }

    private void OnDrawGizmos()
    {
    }

    #endregion
    
}
