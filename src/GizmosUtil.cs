/*
 * Two editor helpers that draw a yellow arrow from a transform to a linked CacheBehaviour, with
 * arrow size 10. Both draw nothing when the link is null.
 */
using UnityEngine;

public static class GizmosUtil
{
    public static void DrawSwitchLink(Transform from, CacheBehaviour to)
    {
        if (to != null)
        {
            Gizmos.color = Color.yellow;
            KuuGizmos.DrawArrow(from.position, to.transform.position, 10);
        }
    }

    public static void DrawGateLink(Transform from, CacheBehaviour to)
    {
        if (to != null)
        {
            Gizmos.color = Color.yellow;
            KuuGizmos.DrawArrow(from.position, to.transform.position, 10);
        }
    }
}
