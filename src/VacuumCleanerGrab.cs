/*
 * Wired nozzle of a vacuum cleaner, grabbed once it is plugged into a socket. Connect places it
 * beside the player, hangs the neck sprite on the socket and schedules the start sound; while it
 * is grabbed, Update redraws the wire between socket and base and schedules the looping sound to
 * follow the start sound. OnUnGrab reverses this, disconnects the host and hands the host back as
 * the next held object, cutting over from whichever sound is playing to the stop sound.
 */
using Constant;
using UnityEngine;


public class VacuumCleanerGrab : GrabObject
{
    public Vector3 mPlaceOffset;
    public Vector3 mSocketBaseOffset;
    public Vector3 mSocketNeckOffset;

    [SerializeField, Child("SocketNeck")]
    SpriteRenderer mSocketNeck;

    VacuumCleaner mHost = default;
    Socket mConnectSocket = default;
    /// <summary>
    /// Half the cord's horizontal reach: GetWireMinMax allows socket x plus or minus this value.
    /// </summary>
    public float mCodeLength = 0;

    [SerializeField, Me]
    private WireCtrl mWireCtrl = default;

    private double mDspStartTime = 0;
    private AudioSource mVacuumSeStart = default;
    private AudioSource mVacuumSeLoop = default;
    const float cSeVolume = 0.4f;

    public AnimationCurve mStartStopCurve = default;

    public void Init(VacuumCleaner host)
    {
        mHost = host;
        mWireCtrl.Init(100);
    }

    public void Connect(Socket socket)
    {
        Vector3 offset = mPlaceOffset;
        // Mirrors the placement horizontally for sockets facing left; converting through Vector2
        // also sets the z offset to zero.
        if (!socket.mIsVacuumToRight)
        {
            offset = new Vector2(-offset.x, offset.y);
        }
        transform.localScale = Vector3.one;
        transform.position = Player.Instance.transform.position - offset;
        mConnectSocket = socket;
        mSocketNeck.gameObject.SetActive(true);
        // The neck is reparented to the socket so it stays there; OnUnGrab moves it back under
        // this object.
        mSocketNeck.transform.parent = mConnectSocket.transform;
        mSocketNeck.transform.position = mConnectSocket.GetSocketAnchor() + mSocketNeckOffset;

        var se = AudioManager.gi().Pop2dDirect(SeList.SE_VACUUM_START, cSeVolume);
        double dspTime = AudioSettings.dspTime + 0.05; // 処理遅れのDSPタイムに合わせることで再生遅延を防ぐ
        mVacuumSeStart = se.GetAudioSource();
        mVacuumSeStart.PlayScheduled(dspTime);

        AudioManager.gi().Play2dSe(SeList.SE_VACUUM_ATTACH, cSeVolume);
        mDspStartTime = dspTime;
    }

    protected override void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        KuuGizmos.DrawLocalWireSphere(transform, mPlaceOffset);
        Gizmos.color = Color.cyan;
        KuuGizmos.DrawLocalWireSphere(transform, mSocketBaseOffset);
        base.OnDrawGizmos();
    }

    public override void OnUnGrab(ref HoldableObject next_hold)
    {
        base.OnUnGrab(ref next_hold);
        mSocketNeck.gameObject.SetActive(false);
        mSocketNeck.transform.parent = transform;
        mWireCtrl.StoreSections();
        mHost.Disconnect();
        // Releasing the nozzle gives the player the vacuum body to hold next.
        next_hold = mHost;

        var se = AudioManager.gi().Pop2dDirect(SeList.SE_VACUUM_STOP, cSeVolume);
        double dspTime = AudioSettings.dspTime + 0.05; // 処理遅れのDSPタイムに合わせることで再生遅延を防ぐ
        se.GetAudioSource().PlayScheduled(dspTime);
        if (mVacuumSeStart)
        {
            // The start sound's play time divided by 5 is mapped through mStartStopCurve to choose
            // where the stop sound begins; for example 2.5 seconds gives 0.5, and a curve value of
            // 0.4 starts the stop clip at 40% of its length.
            float seTimePer = mVacuumSeStart.time / 5;
            se.GetAudioSource().time = mStartStopCurve.Evaluate(seTimePer) * se.GetAudioSource().clip.length;
            // The start and loop sounds are cut at the same DSP time at which the stop sound
            // begins.
            mVacuumSeStart.SetScheduledEndTime(dspTime);
            mVacuumSeStart = null;
        }
        if (mVacuumSeLoop)
        {
            mVacuumSeLoop.SetScheduledEndTime(dspTime);
            mVacuumSeLoop = null;
        }

        AudioManager.gi().Play2dSe(SeList.SE_VACUUM_ATTACH, cSeVolume);
    }

    public Vector3 GetSocketBaseAnchor()
    {
        return transform.TransformPoint(mSocketBaseOffset);
    }

    protected override void Update()
    {
        base.Update();

        if (Player.Instance.IsGrabObj(this))
        {
            Vector3 neckPos = mConnectSocket.GetSocketAnchor();
            Vector3 basePos = GetSocketBaseAnchor();
            mWireCtrl.UpdateWire(neckPos, basePos);

            // Checks 0.1 seconds early so the loop is scheduled ahead of its start, 5 seconds
            // after mDspStartTime; clearing mVacuumSeStart then makes OnUnGrab skip the
            // start-to-stop mapping.
            if (mVacuumSeLoop == null && AudioSettings.dspTime >= mDspStartTime + 5 - 0.1)
            {
                Se2d se = AudioManager.gi().Pop2dDirect(SeList.SE_VACUUM_LOOP, cSeVolume);
                mVacuumSeLoop = se.GetAudioSource();
                mVacuumSeLoop.PlayScheduled(mDspStartTime + 5);
                mVacuumSeLoop.loop = true;
                mVacuumSeStart = null;
            }
        }
    }

    public override bool IsWired()
    {
        return true;
    }

    public override bool IsCanExitArea()
    {
        return false;
    }

    public override void GetWireMinMax(out float min_x, out float max_x)
    {
        min_x = mConnectSocket.transform.position.x - mCodeLength;
        max_x = mConnectSocket.transform.position.x + mCodeLength;
    }

    public override bool IsValidCollect()
    {
        return false;
    }
}
