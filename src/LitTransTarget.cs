/*
 * Camera target for a transform, with a correction for a MovePerspective found on it or on a
 * parent.
 */
using UnityEngine;

public class LitTransTarget : ICameraTarget
{
    private MovePerspective mHolderObj;
    Transform mTrans;
    public LitTransTarget(Transform trans)
    {
        mHolderObj = SoldanexComp.TryGetInParentsOrMe<MovePerspective>(trans, trans);
        if (mHolderObj != null)
        {
            mHolderObj.InitIfNot();
            mTrans = trans;
        }
        else
        {
            mTrans = trans;
        }
    }
    public Vector3 GetFocusPosition()
    {
        if (mHolderObj != null)
        {
            // Example: holder original position (10,0,0), holder now at (12,0,0), transform at
            // (13,1,0) gives an offset of (1,1,0) and a focus of (11,1,0).
            return mHolderObj.GetOriginalPosition() + (mTrans.position - mHolderObj.transform.position);
        }
        return mTrans.position;
    }
}
