/*
 * Talk host whose balloon root sits mTalkRootOffset, 75 units up by default, above the ship; the
 * gizmo draws that point in the editor.
 */
using UnityEngine;

public class SpaceShip : CacheBehaviour, ITalkHost
{
    public Vector3 mTalkRootOffset = Vector3.up * 75;

    public NovelViewType ViewType => NovelViewType.Balloon;

    public Vector3 GetTalkRoot()
    {
        return transform.position + mTalkRootOffset;
    }

    private void OnDrawGizmos()
    {
        //会話の起点
        Gizmos.color = Color.red;

        Gizmos.DrawWireSphere(GetTalkRoot(), 10);

    }
}
