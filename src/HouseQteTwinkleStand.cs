/*
 * Moves the player onto a stand during a demo and points the camera at the host director. While
 * the player stands there, input steers a light focus whose position the host clamps. GetOn and
 * GetOff pair up: bind and unbind, camera on host then back on player, focus shown then hidden,
 * with velocity reset on leaving.
 */
using UniRx.Async;
using UnityEngine;

public class HouseQteTwinkleStand : CacheBehaviour, IUseStartDemo
{
    public Vector3 mStandOffset;
    public HoldableObject mBlackLight;

    [Brother("LightFocus")]
    [SerializeField]
    private Transform mLightFocus;

    [Parent]
    [SerializeField]
    private HouseQteTwinkleDirector mHost;

    private bool mIsStanding;

    private Vector3 mVel;
    private const float cAccel = 400;
    private const float cMaxVel = 60;

    private void Awake()
    {
        mLightFocus.gameObject.SetActive(false);
    }

    public async UniTask GetOn()
    {
        await GameScene.Instance.StartDemo(this, false);
        GameScene.Instance.DisablePlayAreaBgmOnDemoEnd();

        Player.Instance.StartBind(true);
        var chara = (ICharacterActor) Player.Instance;
        await UniTask.Yield();
        await ActorUtil.WalkToTarget(chara, transform.position.x);
        chara.LookDir(true);
        AudioManager.gi().Play2dSe("touch", 1.0f, 1.0f);
        Player.Instance.WarpPosition(transform.position + mStandOffset);

        // The camera follows the director rather than the player; GetOff points it back at the
        // player.
        MainCamera.gi().poser.StartFollow2d(new LitTransTarget(mHost.transform), -1, -1);
        await MainCamera.gi().poser.WaitForStable();
        
        mIsStanding = true;

        // The focus is shown only if the black light is held at this moment; otherwise Update
        // never moves it.
        if (Player.Instance.IsHoldObj(mBlackLight))
        {
            mLightFocus.gameObject.SetActive(true);
        }

        await GameScene.Instance.EndDemo(this);
    }

    public async UniTask GetOff()
    {
        MainCamera.gi().poser.StartFollow2d(Player.Instance, -1, -1);
        await MainCamera.gi().poser.WaitForStable();
        await UniTask.Yield();
        Player.Instance.WarpPosition(transform.position.x);
        Player.Instance.EndBind();
        mIsStanding = false;

        mLightFocus.gameObject.SetActive(false);
        mVel = Vector3.zero;
    }

    private void Update()
    {
        if (!GameScene.Instance.IsPlayable()) return;

        if (mIsStanding)
        {
            var x = MyInput.gi().GetHorizontalRaw();
            var y = MyInput.gi().GetVerticalRaw();
            
            if (mLightFocus.gameObject.activeSelf)
            {
                // The target velocity is the input capped at length 1 times cMaxVel.
                var dvel = new Vector3(x, y, 0).LimitLength(1) * cMaxVel;
                var sub = dvel - mVel;
                if (!sub.IsNearZero())
                {
                    // This shortens the gap to the target by cAccel × Dt. When the step would
                    // overshoot, the dot product is ≤ 0 and mVel snaps to the target. Example:
                    // from rest with full right input at Dt = 1/60, mVel becomes about (6.67, 0),
                    // and it reaches 60 after about 0.15 s.
                    var b = sub - sub.normalized * cAccel * KuuTime.Dt;
                    if (Vector3.Dot(b, sub) <= 0)
                    {
                        b = Vector3.zero;
                    }

                    mVel = dvel - b;
                }
                mLightFocus.position = mHost.LimitScreenBounds(mLightFocus.position + (mVel * KuuTime.Dt));
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        KuuGizmos.DrawLocalWireSphere(transform, mStandOffset, 5);
    }

    public Object GetContext() => this;
}
