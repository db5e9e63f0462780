/*
 * Holdable hat whose hold action toggles between holding it at the head and at the middle;
 * dropping it clears the flag, so the next action moves it to the head.
 */
using UnityEngine;

public class Hat : HoldableObject
{
    private bool isUsing = false;
    public bool IsUsing => isUsing;

    public override bool CanHoldAction
    {
        get
        {
            return true;
        }
    }

    public override void DoHoldAction()
    {
        AudioManager.gi().Play2dSe("touch", 1, 1);
        if (isUsing)
        {
            Player.Instance.HoldToMiddle();
        }
        else
        {
            Player.Instance.HoldToHead();
        }
        isUsing = !isUsing;
    }

    public override void OnUnHold(Transform parent, Vector3 position, int layer, bool toFloor)
    {
        base.OnUnHold(parent, position, layer, toFloor);
        isUsing = false;
    }
}
