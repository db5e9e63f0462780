/*
 * A ghost met early in its scene. Once it can act and the player is near, it starts mMeetDemo, and
 * mIsMeeted stops later frames from retriggering it.
 */
using KuuLibrary;
using UnityEngine;

/**
 * 別邸2-2
 * シーンの序盤に出会う
 */
public class GhostAnnexGirl1 : Ghost
{
    public SceneDemo mMeetDemo;
    private bool mIsMeeted;


    public override void Init()
    {
        base.Init();
    }

    protected override void Update()
    {
        base.Update();
        if (!IsCanAction())
        {
            return;
        }

        CtrlMeetDemo();
    }

    private bool CtrlMeetDemo()
    {
        if (mMeetDemo != null && !mMeetDemo.IsPlayed() && !mIsMeeted)
        {
            if (GhostUtil.CalcIsPlayerNear(this))
            {
                OnTriggerEnterPlayer();
            }
            // Returns true while the meet demo is still pending, whether or not the player was
            // near on this frame.
            return true;
        }

        return false;
    }

    public override void OnTriggerEnterPlayer()
    {
        if (!IsCanAction()) return;
        if (mMeetDemo != null && !mMeetDemo.IsPlayed())
        {
            if (mMeetDemo.IsPlayed())
            {
                return;
            }

            mIsMeeted = true;
            mMeetDemo.StartDemo();
            return;
        }
    }
}
