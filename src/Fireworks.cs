/*
 * Holdable firework that is lit by holding it against a candle and then burns for a fixed time.
 * Candle contact raises a heat value that FixedUpdate drains, and CtrlFire in Update moves the
 * state between Non and Heating; reaching the heat limit lights it, after which FixedUpdate
 * advances a burn timer and CtrlFire ends it as Dead. ApplyAnim picks the held or ground animation
 * for the current state and starts or stops the looping firework sound, so it runs after every
 * state change and after hold or release.
 */
using UnityEngine;

public class Fireworks : HoldableObject
{
    private float mHeatTime = 0;
    /// <summary>
    /// Heat needed to ignite; candle contact adds 2 per physics second and FixedUpdate removes 1,
    /// so with contact every physics step ignition takes about 3 seconds.
    /// </summary>
    private const float cHeatTimeMax = 3;

    private float mFireTime = 0;
    /// <summary>
    /// Burn time, in seconds of fixed time, before the firework dies on its own.
    /// </summary>
    private const float cFireTimeMax = 13;

    public enum FireState
    {
        Non,
        Heating,
        Fire,
        Dead,
    }

    private FireState mFireState = FireState.Non;
    private AudioSource mFireworksSe = default;

    public Sprite mSpriteGround;
    public Sprite mSpriteHold;

    [SerializeField, Child("Fire")]
    private Animator mFire = default;

    [SerializeField, Me]
    private Lamp mLamp = default;

    public CollectObjInfo mReplaceCollectObj = default;

    /// <summary>
    /// Reports the replacement object's id instead of an id of its own.
    /// </summary>
    public override string GetCollectObjId()
    {
        return mReplaceCollectObj.Id;
    }

    protected override void Awake()
    {
        base.Awake();
        mLamp.Hide();
    }

    protected override  void Update()
    {
        base.Update();
        CtrlFire();
    }

    /// <summary>
    /// If it is disabled while lying on the ground and burning, it goes out; a held firework keeps
    /// its state.
    /// </summary>
    private void OnDisable()
    {
        if (!IsHolded())
        {
            DeadIfFire();

        }
    }

    private void FixedUpdate()
    {
        if (!GameScene.Instance.IsPlayable())
        {
            return;
        }

        if (IsBeforeFire())
        {
            // Heat drains whenever the firework is not yet lit, including while it touches a
            // candle, and is clamped at zero.
            mHeatTime -= Time.fixedDeltaTime * 1f;
            mHeatTime = Mathf.Max(mHeatTime, 0);
        }

        if(IsFire())
        {
            mFireTime += Time.fixedDeltaTime;
            // Clamped at cFireTimeMax; CtrlFire turns that into the Dead state on the next
            // playable Update.
            mFireTime = Mathf.Min(mFireTime, cFireTimeMax);
        }
    }

    protected void CtrlFire()
    {
        if (!GameScene.Instance.IsPlayable())
        {
            return;
        }

        if (IsBeforeFire())
        {
            bool isHeating = mHeatTime > 0;
            bool isHeatingState = mFireState == FireState.Heating;
            // Only a change between heating and not heating replays the animation, so it is not
            // restarted every frame.
            if (isHeating == isHeatingState)
            {
                return;
            }
            if (isHeating)
            {

                mFireState = FireState.Heating;
            }
            else
            {

                mFireState = FireState.Non;
            }
            ApplyAnim();
        }
        else if (IsFire())
        {
            // FixedUpdate only advances the timer; the switch to Dead happens here.
            if (mFireTime >= cFireTimeMax)
            {
                Dead();
            }
        }
    }

    private bool IsBeforeFire()
    {
        return mFireState == FireState.Non || mFireState == FireState.Heating;
    }

    public void OnHoldTouchStayCandle(Candle candle)
    {
        if (IsBeforeFire())
        {
            // The candle is collected through GameScene in the same step that the firework lights.
            mHeatTime += Time.fixedDeltaTime * 2;
            if (mHeatTime >= cHeatTimeMax)
            {
                Fire();
                GameScene.Instance.TryCollectObj(candle);
            }
        }
    }

    private void ApplyAnim()
    {
        if (IsHolded())
        {
            if (mFireState == FireState.Non)
            {
                mFire.Play("FireworksAnimNon");
                // Returning to Non stops any firework loop that is still playing.
                if (mFireworksSe != null)
                {
                    mFireworksSe.Stop();
                    mFireworksSe = null;
                }
            }
            else if (mFireState == FireState.Heating)
            {
                mFire.Play("FireworksAnimHeat");
            }
            else if (mFireState == FireState.Fire)
            {
                mFire.Play("FireworksAnim");
                // The null check keeps hold and release from starting a second loop while one is
                // already playing.
                if (mFireworksSe == null)
                {
                    mFireworksSe = AudioManager.gi().Play2dSeLoop(SeList.SE_FIREWORKS, 1);
                }
            }
            else
            {
                mFire.Play("FireworksAnimDead");
                if (mFireworksSe != null)
                {
                    mFireworksSe.Stop();
                    mFireworksSe = null;
                }
            }

        }
        else
        {
            if (mFireState == FireState.Non)
            {
                mFire.Play("FireworksAnimNon");
                if (mFireworksSe != null)
                {
                    mFireworksSe.Stop();
                    mFireworksSe = null;
                }
            }
            else if (mFireState == FireState.Heating)
            {
                mFire.Play("FireworksAnimHeatGround");
            }
            else if (mFireState == FireState.Fire)
            {
                mFire.Play("FireworksAnimGround");
                if (mFireworksSe == null)
                {
                    mFireworksSe = AudioManager.gi().Play2dSeLoop(SeList.SE_FIREWORKS, 1);
                }
            }
            else
            {
                mFire.Play("FireworksAnimDeadGround");
                if (mFireworksSe != null)
                {
                    mFireworksSe.Stop();
                    mFireworksSe = null;
                }
            }
        }
    }

    public override void OnHold(Transform parent)
    {
        base.OnHold(parent);
        mRenderer.sprite = mSpriteHold;
        ApplyAnim();
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        mRenderer.sprite = mSpriteGround;
        ApplyAnim();
    }

    public void Fire()
    {
        mFireState = FireState.Fire;
        mLamp.Show();
        // Heat is pinned at the limit; it no longer matters once the state leaves Non and Heating.
        mHeatTime = cHeatTimeMax;
        ApplyAnim();
    }

    public void DeadIfFire()
    {
        if (IsFire())
        {
            Dead();
        }
    }

    private void Dead()
    {
        mFireState = FireState.Dead;
        mLamp.Hide();
        mFireTime = cFireTimeMax;
        ApplyAnim();
    }

    public void OnPutBucket()
    {
        // The bucket puts it out without ApplyAnim; the fire object and its light are just hidden.
        mFire.gameObject.SetActive(false);
        mLamp.Hide();
        mHeatTime = 0;
        mFireState = FireState.Dead;
        if (mFireworksSe != null)
        {
            mFireworksSe.Stop();
            mFireworksSe = null;
        }
    }

    public bool IsFireOrDead()
    {
        // True for any firework that has been lit, including one put out by the bucket.
        return mFireState == FireState.Fire || mFireState == FireState.Dead;
    }

    public bool IsFire()
    {
        return mFireState == FireState.Fire;
    }

    public override bool IsValidCollect()
    {
        return false;
    }

}
