/*
 * Holdable object that always reports itself as not collectable.
 */
using UnityEngine;
using UniRx.Async;

public class TvRemocon : HoldableObject
{
    public override bool IsValidCollect()
    {
        return false;
    }
}
