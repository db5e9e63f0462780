/*
 * Grabbable cart that, when released inside its starting area, waits mSlideTime and rolls
 * rightward back to its starting x if it is left of it; otherwise it is snapped there at once. Its
 * Rigidbody2D exists only while it is not grabbed: OnGrab destroys it and OnUnGrab adds a new one.
 * A looping move sound plays while it rolls back, or while the player walks with it after
 * StopForGrab, and fades once it is neither pulled nor moving. Pushing it into mBigBaggage while
 * it is grabbed plays a hit sound and a monologue.
 */
using UniRx.Async;
using UnityEngine;

public class WagonCart : GrabObject
{
    private const float cSpeed = 50;

    public float mSlideTime = 0;

    private AudioSource mMoveSe = default;

    [SerializeField, Me]
    private Rigidbody2D mRigidBody = default;

    public HoldableObject mBigBaggage = default;

    /// <summary>
    /// Starting position and area are captured in Awake and used as the roll-back target.
    /// </summary>
    private Vector3 mInitialPos = default;


    private float mUnGrabTime = 0;
    private bool mIsStopForGrab = false;

    private StageArea mInitialArea = default;

    protected override void Awake()
    {
        base.Awake();
        mInitialPos = transform.position;
        mInitialArea = StageArea.FindInParent(this);
    }

    private void OnDisable()
    {
        if (mMoveSe != null)
        {
            KuuAudio.FadeStopAudio(mMoveSe).Forget();
            mMoveSe = null;
        }
    }

    protected override void Update()
    {
        base.Update();

        if(mMoveSe != null)
        {
            if (!Player.Instance.IsGrabObj(this) || !Player.Instance.IsWalk() )
            {
                // A missing rigidbody, as while grabbed, counts as stopped.
                if (mRigidBody == null || mRigidBody.velocity == Vector2.zero)
                {
                    KuuAudio.FadeStopAudio(mMoveSe, 0.3f).Forget();
                    mMoveSe = null;
                }
            }
        }

        if (!GameScene.Instance.IsPlayable())
        {
            return;
        }

        if (mIsStopForGrab)
        {
            if (Player.Instance.IsGrabObj(this) && Player.Instance.IsWalk() && mMoveSe == null)
            {
                mMoveSe = AudioManager.gi().Play2dSeLoop(SeList.SE_WAGON_MOVE, 0.3f);
            }
        }
        else
        {
            // Roll-back runs only until StopForGrab is called; OnUnGrab clears that flag and
            // restarts the timer.
            if (!Player.Instance.IsGrabObj(this)
                && mInitialArea.IsInThisArea(transform))
            {
                mUnGrabTime += KuuTime.Dt;
                // Example: released at x = -5 with a start x of 0 and mSlideTime 1, it waits one
                // second, moves right at 50 units per second until x reaches 0, then is snapped
                // there.
                if (transform.position.x < mInitialPos.x)
                {
                    if (mUnGrabTime > mSlideTime)
                    {
                        mRigidBody.velocity = Vector2.right * cSpeed;
                        if (mMoveSe == null)
                        {
                            mMoveSe = AudioManager.gi().Play2dSeLoop(SeList.SE_WAGON_MOVE, 0.3f);
                        }
                    }
                }
                else
                {
                    mRigidBody.velocity = Vector2.zero;
                    transform.position = mInitialPos;
                }
            }
        }
    }

    public override void OnGrab(Transform parent)
    {
        // Removed so that physics stops acting on the cart while it is grabbed; OnUnGrab creates a
        // new one.
        Destroy(mRigidBody);
        base.OnGrab(parent);
    }

    public override void OnUnGrab(ref HoldableObject next_hold)
    {
        base.OnUnGrab(ref next_hold);
        mRigidBody = this.gameObject.AddComponent<Rigidbody2D>();
        mRigidBody.velocity = Vector2.zero;
        mRigidBody.simulated = true;
        mRigidBody.constraints = RigidbodyConstraints2D.FreezeRotation;
        mIsStopForGrab = false;
        mUnGrabTime = 0;
    }

    public override void StopForGrab()
    {
        mRigidBody.velocity = Vector2.zero;
        mIsStopForGrab = true;
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.transform == mBigBaggage.transform && Player.Instance.IsGrabObj(this))
        {
            AudioManager.gi().Play3dSe(SeList.SE_WAGON_HIT, transform.position);
        }
    }

    private void OnCollisionStay2D(Collision2D other)
    {
        if (other.transform == mBigBaggage.transform && Player.Instance.IsGrabObj(this))
        {
            GameScene.Instance.Monologue.PlayTextByKeyIfIdle("Monologue/Station", "CantProceedGrabBySomething");
        }
    }

    public override bool IsCanExitArea()
    {
        return false;
    }
}
