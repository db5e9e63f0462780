/*
 * Base for touchable area exits: lock-on shows a down arrow when mIsGoDown is set, else up.
 */
using UnityEngine;

public abstract class AreaChangeObjBase : TouchObjBase {
    [SerializeField] protected bool mIsGoDown;

    //-------- method --------
    protected override LockOnType GetLockOnType() {
        return mIsGoDown ? LockOnType.ArrowDown : LockOnType.ArrowUp;
    }
}
