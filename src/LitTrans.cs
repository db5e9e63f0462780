/*
 * Returns a transform's world position with any MovePerspective shift removed. It looks up a
 * MovePerspective through KuuComp.TryGetInParentsOrMe and, if one is found, adds the transform's
 * current offset from it to the MovePerspective's original position.
 */
using UnityEngine;

public static class LitTrans
{
    // 座標を取得。MovePerspectiveを取っている場合は、移動させてもMovePerspectiveが持っている値を返す
    public static Vector3 Position(Transform trans)
    {
        var move_p = KuuComp.TryGetInParentsOrMe<MovePerspective>(trans, trans);
        if (move_p == null)
        {
            return trans.position;
        }
        else
        {
            var offset = trans.position - move_p.transform.position;
            return move_p.GetOriginalPosition() + offset;
        }

    }
}
