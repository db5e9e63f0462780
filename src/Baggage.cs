/*
 * Changes how held-item targeting treats this object: when the player holds an Umbrella whose
 * CanCatchByThis accepts it, lock-on becomes a combination with the drop-baggage tip; otherwise
 * the base behaviour applies.
 */
using UnityEngine;

public class Baggage : HoldableObject
{
    protected override LockOnType GetLockOnType()
    {
        if (IsCanCatch())
        {
            return LockOnType.Combination;
        }

        return base.GetLockOnType();
    }

    private bool IsCanCatch()
    {
        return Player.Instance.IsHoldObj<Umbrella>()
            && Player.Instance.GetHoldObj<Umbrella>().CanCatchByThis(this);
    }

    public override eActionTips GetLockOnActionTips()
    {
        if (IsCanCatch())
        {
            return eActionTips.DropBaggage;
        }
        return base.GetLockOnActionTips();
    }
}
