/*
 * Holdable object that always reports itself as not valid to collect.
 */
using UnityEngine;

public class CakeBoxHold : HoldableObject
{
    public override bool IsValidCollect()
    {
        return false;
    }
}
