/*
 * Talk host that reports the Still view type and a talk root at the world origin.
 */
using UnityEngine;

public class StillTalkerDummy : CacheBehaviour, ITalkHost
{
    NovelViewType ITalkHost.ViewType => NovelViewType.Still;

    Vector3 ITalkHost.GetTalkRoot()
    {
        return Vector3.zero;
    }
}
