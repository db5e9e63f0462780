/*
 * Holds the talk anchor for a GhostParabola host and forwards answers to it, so InitHost must run
 * before CallAnswer.
 */
using UnityEngine;

using UniRx.Async;


public class Parabola : CacheBehaviour
{
    [SerializeField] [Child("TalkAnchor", true)] Transform mTalkAnchor = null;
    GhostParabola mHost;
    public Transform GetTalkAnchor() { return mTalkAnchor; }
    public void InitHost(GhostParabola ghost) { mHost = ghost;  }

    public Vector3 GetTalkRoot()
    {
        return mTalkAnchor.position;
    }

    public void CallAnswer()
    {
        mHost.OnParabolaAnswer();
    }
}
